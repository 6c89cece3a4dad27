/*
 * Unit tests for XmlReader: each Read advances one tag, setting tagName, isOpeningTag, trimmed
 * content and that tag's attributes, and Read(name) stops at the named closing tag. SceneNameTests
 * loads an empty named scene through Engine and checks LevelManager's scene-name helpers.
 */
using UnityEngine;
using Xunit;

public class XmlReaderTests
{
	[Fact]
	public void OpeningTagsCarryTrimmedContentUpToTheNextTag()
	{
		// The content " 1_2 " is trimmed to "1_2". The newline and indent after <room> do not form
		// a tag of their own.
		XmlReader r = new XmlReader("<room>\n  <id> 1_2 </id>\n</room>");
		Assert.True(r.Read());
		Assert.Equal("room", r.tagName);
		Assert.True(r.Read());
		Assert.Equal("id", r.tagName);
		Assert.True(r.isOpeningTag);
		Assert.Equal("1_2", r.content);
		Assert.True(r.Read());
		Assert.False(r.isOpeningTag);
		Assert.Equal("id", r.tagName);
	}

	[Fact]
	public void ReadWithEndingTagStopsAtThatClosingTagOnly()
	{
		XmlReader r = new XmlReader("<easy><time>30</time></easy><hard></hard>");
		// The first Read consumes <easy>. Read("easy") then returns true for <time> and </time>
		// and false on </easy>, giving a count of 2. A further call moves on to <hard>.
		r.Read();
		int tags = 0;
		while (r.Read("easy")) tags++;
		Assert.Equal(2, tags);
		Assert.Equal("easy", r.tagName);
		Assert.True(r.Read("easy"));
		Assert.Equal("hard", r.tagName);
	}

	[Fact]
	public void EachTagHasOnlyItsOwnAttributes()
	{
		XmlReader r = new XmlReader("<pattern name=\"First Wave\" speed=\"2\">1 - 2</pattern><pattern>3</pattern><x/>");
		r.Read();
		Assert.Equal("First Wave", r.FindAttribute("name"));
		Assert.Equal("2", r.FindAttribute("speed"));
		Assert.Equal("1 - 2", r.content);
		r.Read();
		r.Read();
		// After the third Read the reader is on the second <pattern>, which has no attributes, so
		// both lookups give null.
		Assert.Null(r.FindAttribute("name"));
		Assert.Null(r.FindAttribute("other"));
	}

	[Fact]
	public void EndOfTextEndsReading()
	{
		XmlReader r = new XmlReader("<a>x</a>");
		Assert.True(r.Read());
		Assert.True(r.Read());
		Assert.False(r.Read());
		// Text left open after <b> still counts as a tag: its content is "y", and the next Read
		// returns false.
		r = new XmlReader("<a>x</a><b> y");
		r.Read();
		r.Read();
		Assert.True(r.Read());
		Assert.Equal("y", r.content);
		Assert.False(r.Read());
	}
}

public class SceneNameTests
{
	static void InScene(string name)
	{
		// Resets Engine, registers a single scene under the given name with an empty builder, and
		// loads it immediately so that the active scene has that name.
		Engine.Reset();
		Engine.Scenes.Clear();
		Engine.Scenes.Add(new System.Collections.Generic.KeyValuePair<string, System.Action>(name, () => { }));
		Engine.LoadSceneNow(name);
	}

	[Theory]
	[InlineData("World_003", 3)]
	[InlineData("Title", 0)]
	[InlineData("Start_Intro", 0)]
	[InlineData("EndCredits", 0)]
	public void GetWorldReadsTheNumberAfterTheUnderscore(string scene, int world)
	{
		InScene(scene);
		Assert.Equal(world, LevelManager.GetWorld());
	}

	[Fact]
	public void SceneNameContainsLooksAtTheActiveScene()
	{
		InScene("Generic_Room");
		Assert.True(LevelManager.SceneNameContains("Room"));
		Assert.False(LevelManager.SceneNameContains("World"));
	}
}
