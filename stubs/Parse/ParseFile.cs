// Stand-in for Parse's ParseFile: a file of the data file's folder, reached by its file:// URL.
using System;

namespace Parse {
	public class ParseFile {
		public string Name { get; private set; }
		public Uri Url { get; private set; }

		internal ParseFile(string name, Uri url) {
			Name = name;
			Url = url;
		}
	}
}
