/*
 * Holds a list of card collections without duplicates and lets callers enumerate, count and clear
 * it.
 */
using System.Collections;
using System.Collections.Generic;

public class CollectionMetaList : IEnumerable
{
    public bool isLoading;
    public bool isValid = false;
    public List<CollectionsMeta> cardCollections = new List<CollectionsMeta>();


    public void AddCardCollection(CollectionsMeta cC)
    {
        // Contains uses reference equality here, since CollectionsMeta does not override Equals,
        // so the same object is added only once.
        if (!cardCollections.Contains(cC))
        {
            cardCollections.Add(cC);
        }
    }

    public IEnumerator GetEnumerator()
    {
        return cardCollections.GetEnumerator();
    }

    public int Count()
    {
        return cardCollections.Count;
    }

    public void Clear()
    {
        cardCollections.Clear();
    }
}
