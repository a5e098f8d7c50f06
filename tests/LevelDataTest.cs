/*
 * Checks that Level's static loaders read XML level data and report it by message to a Receiver
 * component, which keeps whatever it last heard. Each test loads from a data path and then reads
 * the Receiver's fields, so results come from the loader's callbacks rather than from return
 * values. One test writes its own data file and loads it under a comma-decimal culture to check
 * that numbers still parse.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class LevelDataTest {
	readonly Receiver receiver;

	/// <summary>
	/// Engine.Reset runs first so the Receiver is built in a cleared engine state, not one left by
	/// an earlier test.
	/// </summary>
	public LevelDataTest () {
		Engine.Reset();
		receiver = new GameObject("Receiver", typeof(Receiver)).GetComponent<Receiver>();
	}

	[Fact]
	public void LoadLevelReadsTheLevelAndWhatComesNext () {
		Level.LoadLevel(receiver, "Data/Story", 1, 1, 3);
		Level level = receiver.level;
		Assert.Equal(Level.GameModes.STORY, level.gameMode);
		Assert.Equal(TargetInfo.GameTargets.DIFF, level.targets[0].type);
		Assert.Equal(2, level.targets[0].target);
		Assert.Equal("Night", level.sceneName);
		Assert.True(level.rainy);
		Assert.Equal(new[] { 3, 5 }, new[] { level.competitors[0].index, level.competitors[1].index });
		Assert.Equal("Blaze", level.competitors[1].name);
		Assert.Equal(4f, level.shootDelay);
		// Level 3 of group 1 leads to level 1 of group 2, and the pack is not yet completed.
		Assert.Equal(new object[] { 1, 2, false }, new object[] { level.nextLevel, level.nextGroup, level.packCompleted });

		Level.LoadLevel(receiver, "Data/Story", 1, 1, 2);
		// Skittle z values come back shifted by -7.6, as the fractions test shows with 0.25
		// becoming 0.25 - 7.6.
		Assert.Equal(new Vector3(4, 0, -7.6f), receiver.level.skittles[1]);
		Assert.Equal(new object[] { 3, 1 }, new object[] { receiver.level.nextLevel, receiver.level.nextGroup });

		Level.LoadLevel(receiver, "Data/Story", 1, 3, 1);
		// After group 3, level 1, what comes next wraps to level 1 of group 1 and packCompleted is
		// set.
		Assert.Equal(new object[] { 1, 1, true }, new object[] { receiver.level.nextLevel, receiver.level.nextGroup, receiver.level.packCompleted });
	}

	[Fact]
	public void GroupsLevelsAndWeights () {
		Level.GetGroups(receiver, "Data/Story", 1);
		Assert.Equal(new ArrayList { "Downtown", "Harbour", "More Packs" }, receiver.list);

		Level.GetLevels(receiver, "Data/Story", 1, 0);
		// Each level entry is a string dictionary, so flags such as skippable come back as the
		// strings "0" and "1", not as bools.
		Assert.Equal(new[] { "0", "1", "0" }, new[] { 0, 1, 2 }.Select(i => ((Dictionary<string, string>)receiver.list[i])["skippable"]));
		Assert.Equal("2", ((Dictionary<string, string>)receiver.list[1])["name"]);

		Level.GetLevelWeights(receiver, "Data/Arcade", 1, 1);
		// The weights list repeats a level index once per unit of weight: index 0 twice, 1 once, 2
		// twice, 3 once, six entries in all.
		Assert.Equal(new ArrayList { 0, 0, 1, 2, 2, 3 }, receiver.list);
	}

	[Fact]
	public void FractionsLoadUnderACommaDecimalCulture () {
		// The file goes into Resources/Data beside the test binaries so that the path
		// "Data/Fractions" resolves to it.
		File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Data", "Fractions.xml"),
			"<story mode=\"STORY\"><group name=\"G\" id=\"1\"><level golds=\"1\" name=\"F\" info=\"1\" description=\"D\">"
			+ "<shootdelay>2.5</shootdelay><duration>60</duration><balls>1</balls><target></target>"
			+ "<skittles><skittle>1.5,0,0.25</skittle></skittles></level></group></story>");
		// Under this culture a culture-sensitive float parse would read "2.5" as 25, so these
		// asserts hold only if the loader parses independently of the current culture.
		Scenes.WithCommaDecimals(() => Level.LoadLevel(receiver, "Data/Fractions", 1, 1, 1));
		Assert.Equal(2.5f, receiver.level.shootDelay);
		Assert.Equal(new Vector3(1.5f, 0, 0.25f - 7.6f), receiver.level.skittles[0]);
	}
}
