namespace Drawing
{
	using System;
	using System.IO;
	using System.Collections;
	using System.Xml;
	using System.Xml.XPath;

	/// <summary>
	/// An utility class for working with XML data.
	/// </summary>
	public class XmlConfig
	{
		private string content = "";
		public string Content
		{
			get {return content;}
			set {content = value;}
		}

		/// <summary>
		/// Runs a simple XPath query on the data.
		/// </summary>
		/// <param name="path">The path.</param>
		/// <returns>An array of result strings.</returns>
		public string[] SelectNodes(string path)
		{
			// An empty document gives no matches, without parsing.
			if(content == "") return new string[0];
			// Only element names separated by "/" are supported, matched by local name from the
			// root downward; there are no predicates, attributes or wildcards.
			string[] parts = path.Split("/".ToCharArray());
			ArrayList results = new ArrayList();
			int count = parts.Length;
			int depth = 0;
			// XmlResolver is null so external entities and DTDs are never fetched.
			XmlTextReader reader = new XmlTextReader(new StringReader(content));
			reader.XmlResolver = null;
			while(reader.Read())
			{
				// The reader depth must equal the path step, so only elements along the exact path
				// match; for "a/b", a must be the root and b its child.
				if(reader.NodeType == XmlNodeType.Element && reader.LocalName == parts[depth] && reader.Depth == depth)
				{
					if((depth = depth + 1) == count)
					{
						// ReadInnerXml moves the reader past the element. Resetting depth to 0
						// lets later matches be found only if the reader meets the root step
						// again, so siblings after the first hit are not collected.
						results.Add(reader.ReadInnerXml());
						depth = 0;
					}
				}
			}
			
			return (string[])results.ToArray(typeof(string));
		}
	}
}
