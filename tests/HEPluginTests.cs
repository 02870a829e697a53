/*
 * Drives the plug-in as a user would, through its named controls, against a temporary copy of
 * sample.map. xUnit builds the class anew for each test, so every test starts with the map open
 * and the scnr tag loaded. Write tests click a button, read the status label, then close the map.
 * They compare the whole file with the original bytes, after Put patches in only the floats the
 * save should change.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;
using Plugin = HEPlugin.HEPlugin;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class HEPluginTests : IDisposable
{
	// sample.map: matg is item 0, scnr item 1; three 52-byte spawns from 0x1A8.
	const int ScnrItem = 1;
	const int SpawnOffset = 0x1A8;
	/// <summary>
	/// Each instance gets its own temp file, deleted in Dispose, so writes never reach sample.map
	/// itself.
	/// </summary>
	readonly string path = Path.GetTempFileName();
	readonly byte[] original;
	readonly Form form = new Form();
	readonly Plugin plugin = new Plugin();

	public HEPluginTests()
	{
		File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample.map"), path, true);
		// Read before the plug-in opens the file, as the baseline for every byte comparison.
		original = File.ReadAllBytes(path);
		form.Controls.Add(plugin);
		form.Show();
		plugin.OpenMap(path);
		plugin.LoadTag(ScnrItem);
	}

	public void Dispose()
	{
		// Guarded because GetOpenedFollowsOpenMapAndCloseMap has already closed the map by now.
		if (plugin.GetOpened()) plugin.CloseMap();
		form.Dispose();
		File.Delete(path);
	}

	/// <summary>
	/// Searches nested controls too and takes the first match; an unknown name throws on the empty
	/// result instead of returning null.
	/// </summary>
	T Find<T>(string name) where T : Control { return (T)plugin.Controls.Find(name, true)[0]; }
	void Type(string name, string text) { Find<TextBox>(name).Text = text; }
	string Status { get { return Find<Label>("StatusLbl").Text; } }

	byte[] Closed()
	{
		// The map is closed before reading, so the compared bytes are those left once the plug-in
		// is done with the file.
		plugin.CloseMap();
		return File.ReadAllBytes(path);
	}

	// Writes a float over one of a spawn's values in a copy of the map's bytes (field 0, 1, 2: x, y, z).
	static void Put(byte[] bytes, int spawn, int field, float value)
	{
		// Spawn 1, field 2 lands at 0x1A8 + 52 + 8 = 0x1E4; the float is written in the machine's
		// byte order.
		BitConverter.GetBytes(value).CopyTo(bytes, SpawnOffset + 52 * spawn + 4 * field);
	}

	[Fact]
	public void TellsTheHostItsIdentity()
	{
		Assert.Equal("Spawn Points", plugin.PluginName());
		Assert.Equal("Map Modder", plugin.PluginAuthor());
		Assert.Equal(new[] { "scnr" }, plugin.TagType());
	}

	[Fact]
	public void GetOpenedFollowsOpenMapAndCloseMap()
	{
		Assert.True(plugin.GetOpened());
		plugin.CloseMap();
		Assert.False(plugin.GetOpened());
	}

	[Fact]
	public void LoadTagListsTheSpawnsAndShowsThePickedOne()
	{
		ComboBox spawns = Find<ComboBox>("SpawnCmb");
		Assert.Equal(3, spawns.Items.Count);
		Assert.Equal("2", Find<TextBox>("ToTxt").Text);
		spawns.SelectedIndex = 1;
		Assert.Equal("10", Find<TextBox>("SmallX").Text);
		Assert.Equal("20.5", Find<TextBox>("SmallY").Text);
		Assert.Equal("-0.75", Find<TextBox>("SmallZ").Text);
	}

	[Fact]
	public void SaveChangeWritesThePickedSpawn()
	{
		// With no spawn picked the save is refused, and the final comparison shows it left no
		// mark.
		Find<Button>("SaveSmall").PerformClick();
		Assert.Equal("Check Selection.", Status);

		Find<ComboBox>("SpawnCmb").SelectedIndex = 1;
		Type("SmallX", "5");
		Type("SmallY", "-6.5");
		Type("SmallZ", "7.25");
		Find<Button>("SaveSmall").PerformClick();
		Assert.Equal("Values Changed", Status);
		byte[] expected = (byte[])original.Clone();
		Put(expected, 1, 0, 5f);
		Put(expected, 1, 1, -6.5f);
		Put(expected, 1, 2, 7.25f);
		Assert.Equal(expected, Closed());
	}

	[Fact]
	public void SaveSetsXOverTheRangeAndLeavesStarredValues()
	{
		Type("FromTxt", "0");
		Type("ToTxt", "1");
		Type("toxtxt", "99");
		Find<Button>("Save").PerformClick();
		Assert.Equal("Range Changed", Status);
		byte[] expected = (byte[])original.Clone();
		// Only x of spawns 0 and 1 moves; spawn 2 and every y and z must stay byte-for-byte the
		// same.
		Put(expected, 0, 0, 99f);
		Put(expected, 1, 0, 99f);
		Assert.Equal(expected, Closed());
	}

	[Theory]
	[InlineData("0", "3", "To Value is Greater Than Spawns.")]
	[InlineData("2", "1", "From Is Greater Than To.")]
	[InlineData("1", "1", "Check From Value.")]
	[InlineData("", "1", "No From Value.")]
	public void SaveRefusesABadRange(string from, string to, string message)
	{
		Type("FromTxt", from);
		Type("ToTxt", to);
		Type("toxtxt", "99");
		Find<Button>("Save").PerformClick();
		Assert.Equal(message, Status);
		Assert.Equal(original, Closed());
	}
}
