// Example host: does the host editor's part, which can't be had. It shows the plug-in in a
// window on the map file named on the command line, handing it the first tag of its type.
using System;
using System.Windows.Forms;

namespace Example
{
	class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			HEPlugin.HEPlugin plugin = new HEPlugin.HEPlugin();
			Halo2.Map map = new Halo2.Map();
			map.Open(args[0], true, true, false, false, false);
			// The first index item whose type is one of the plug-in's tag types; FindIndex gives
			// -1 when none matches.
			int item = Array.FindIndex(map.Index.items, i => Array.IndexOf(plugin.TagType(), i.type) >= 0);
			map.Close();

			plugin.OpenMap(args[0]);
			plugin.LoadTag(item);
			Form form = new Form();
			form.ClientSize = plugin.Size;
			form.Text = plugin.PluginName() + " by " + plugin.PluginAuthor() + " " + plugin.GetVersion();
			form.Controls.Add(plugin);
			// Closing the window closes the map only if the plug-in still has it open.
			form.FormClosed += delegate { if (plugin.GetOpened()) plugin.CloseMap(); };
			Application.Run(form);
		}
	}
}
