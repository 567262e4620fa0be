/*
 * Ordered list of a season's episodes with count, add, clear and enumeration.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SeasonMeta : IEnumerable
{
    public int number;
    public string name;

    public bool isValid;

    public List<EpisodeMeta> myEpisodes = new List<EpisodeMeta>();
	
	public int Count
	{
		get
		{
			return myEpisodes.Count;
		}
	}

	/// <summary>
	/// n is a list position counted from 0, not EpisodeMeta.number, and an index past the end
	/// throws.
	/// </summary>
	public EpisodeMeta getEpisodeByNumber(int n)
	{
	    return myEpisodes[n];
	}
	
	public void addEpisode(EpisodeMeta e)
	{
	    myEpisodes.Add(e);
	}

    public IEnumerator GetEnumerator()
    {
        return myEpisodes.GetEnumerator();
    }

    public void Clear()
    {
        myEpisodes.Clear();
    }
}
