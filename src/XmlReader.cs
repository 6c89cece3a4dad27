using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Text.RegularExpressions;

public class XmlReader
{
	public XmlReader(string aXmlString)
	{
		this.xmlString = aXmlString;
	}

	public string FindAttribute(string name)
	{
		foreach (string[] strings in this.attributes)
		{
			if (strings[0] == name)
			{
				return strings[1];
			}
		}
		return null;
	}

	public bool Read()
	{
		// Scanning resumes from the last '>', so each call advances to the next tag.
		this.index = this.xmlString.IndexOf("<", this.index);
		if (this.index == -1)
		{
			return false;
		}
		this.index++;
		int tagEnd = this.xmlString.IndexOf(">", this.index);
		if (tagEnd == -1)
		{
			return false;
		}
		// Text between '<' and '>'; the name is the part before the first space.
		this.tagFull = this.xmlString.Substring(this.index, tagEnd - this.index);
		this.tagName = this.tagFull.Split(' ')[0];
		// Each tag has only its own attributes.
		this.attributes.Clear();
		if (this.tagFull.Contains(" "))
		{
			// Each quoted value ends at its own closing quote, and only the first '=' of a match
			// splits the name from the value.
			MatchCollection matchCollection = Regex.Matches(this.tagFull, "(\\S+)=\"([^\"]*)\"");
			foreach (Match match in matchCollection)
			{
				string[] pair = match.ToString().Split(new char[] { '=' }, 2);
				this.attributes.Add(new string[]
				{
					pair[0],
					pair[1].Replace("\"", string.Empty)
				});
			}
		}
		this.index = tagEnd;
		if (this.tagName.StartsWith("/"))
		{
			this.isOpeningTag = false;
			this.tagName = this.tagName.Remove(0, 1);
		}
		else
		{
			// A self-closing tag such as <x/> holds no content, so it reads as a closing tag.
			this.isOpeningTag = !this.tagFull.EndsWith("/");
			this.tagName = this.tagName.TrimEnd('/');
		}
		if (this.isOpeningTag)
		{
			int startIndex = this.xmlString.IndexOf("<", this.index);
			// The content runs up to the next '<', or to the end of the text when none follows.
			if (startIndex == -1)
			{
				startIndex = this.xmlString.Length;
			}
			this.content = this.xmlString.Substring(this.index + 1, startIndex - this.index - 1);
			this.content = this.content.Trim();
		}
		return true;
	}

	/// <summary>
	/// Returns false when the matching closing tag is reached, so a loop can stop at the end of a
	/// section.
	/// </summary>
	public bool Read(string endingTag)
	{
		bool result = this.Read();
		if (this.tagName == endingTag && !this.isOpeningTag)
		{
			result = false;
		}
		return result;
	}

	private int index;

	private string xmlString = string.Empty;

	public string tagFull = string.Empty;

	public string tagName = string.Empty;

	public bool isOpeningTag;

	public string content = string.Empty;

	public List<string[]> attributes = new List<string[]>();
}
