using UnityEngine;
using System.Collections.Generic;

// Word-wraps its TextMesh (a TextMesh has no wrapping of its own): lines of at most lineLength characters,
// broken at spaces (a line break replaces the space, so Replace("\n", " ") gives the text back).
public class TextMeshWrap : MonoBehaviour {

	public int lineLength = 30;

	// Sets the wrapped text on the TextMesh and returns the number of lines.
	public int wrapText(string text)
	{
		List<string> lines = new List<string>();
		foreach (string paragraph in text.Split('\n')) {
			string line = null;
			foreach (string word in paragraph.Split(' ')) {
				if (line == null) {
					line = word;
				} else if (line.Length + 1 + word.Length > lineLength) {
					lines.Add(line);
					line = word;
				} else {
					line += " " + word;
				}
			}
			lines.Add(line);
		}
		GetComponent<TextMesh>().text = string.Join("\n", lines.ToArray());
		return lines.Count;
	}
}
