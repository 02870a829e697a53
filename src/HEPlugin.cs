/*
 * A Windows Forms control that views and edits the X, Y and Z floats of a list of 52-byte entries
 * in a map's scnr tag. OpenMap opens the map. LoadTag then reads an entry count and a pointer from
 * the tag's meta and copies each entry's three coordinates into parallel arrays, filling the combo
 * box with the entry indices. Both save buttons change those arrays and then call SaveChanges,
 * which writes every entry's coordinates back to the map stream. OpenMap must run before LoadTag,
 * and LoadTag must run before any save.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using Halo2;
using System.ComponentModel;


namespace HEPlugin
{
	public class HEPlugin : System.Windows.Forms.UserControl
	{
		private const string pluginName = "Spawn Points";
		private const string pluginAuthor = "Map Modder";

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		private MapIndexItem tag;
		private string[] ESEntry;
		private ushort EOffset;
		private uint ESCount;
		private string filename;
		private Map map;

		private GroupBox MainBox;
		private Label MyLbl2;
		private Label MyLbl1;
		private Button Save;
		private GroupBox groupBox1;
		private TextBox ToTxt;
		private TextBox FromTxt;
		private Label MyLbl3;
		private GroupBox SmallBox;
		private ComboBox SpawnCmb;
		private TextBox SmallY;
		private Label label1;
		private TextBox SmallX;
		private Label label2;
		private TextBox SmallZ;
		private Label label3;
		private TextBox toytxt;
		private TextBox toxtxt;
		private TextBox toztxt;
		private Label label4;
		private Label label5;
		private Button SaveSmall;
		private Label StatusLbl;

		/// <summary>
		/// Coordinates are stored by entry index, from 0 to tCount-1, with room for 5000 entries.
		/// </summary>
		private float[] ArrayX = new float[5000];
		private float[] ArrayY = new float[5000];
		private float[] ArrayZ = new float[5000];

		/// <summary>
		/// Both are set by LoadTag and read by SaveChanges. Save_Click also uses tCount as the
		/// upper bound of its range.
		/// </summary>
		private UInt32 SpawnOffsets = 0;
		private UInt32 tCount = 0;

		private string[] pluginTagType = { "scnr" };
		private bool tmpVal = false;
		private bool opened = false;
	
		public HEPlugin()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			}

		/// <summary>
		/// True between OpenMap and CloseMap.
		/// </summary>
		public bool GetOpened() { return opened; }
		public string GetVersion() { return Application.ProductVersion; }

		public void OpenMap(string fn)
		{
			filename = fn;
			map = new Map();
			map.Open(filename, true, true, false, false, false);
			opened = true;


		}

		public void CloseMap()
		{
			map.Close();
			opened = false;
		}


		public string[] TagType()
		{
			return pluginTagType;
		}


		public string PluginName()
		{
			return pluginName;
		}


		public string PluginAuthor()
		{
			return pluginAuthor;
		}


		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.MainBox = new System.Windows.Forms.GroupBox();
			this.toytxt = new System.Windows.Forms.TextBox();
			this.MyLbl2 = new System.Windows.Forms.Label();
			this.toxtxt = new System.Windows.Forms.TextBox();
			this.MyLbl1 = new System.Windows.Forms.Label();
			this.Save = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.label4 = new System.Windows.Forms.Label();
			this.ToTxt = new System.Windows.Forms.TextBox();
			this.FromTxt = new System.Windows.Forms.TextBox();
			this.toztxt = new System.Windows.Forms.TextBox();
			this.MyLbl3 = new System.Windows.Forms.Label();
			this.SmallBox = new System.Windows.Forms.GroupBox();
			this.SaveSmall = new System.Windows.Forms.Button();
			this.SmallY = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.SmallX = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.SmallZ = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.SpawnCmb = new System.Windows.Forms.ComboBox();
			this.label5 = new System.Windows.Forms.Label();
			this.StatusLbl = new System.Windows.Forms.Label();
			this.MainBox.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.SmallBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// MainBox
			// 
			this.MainBox.Controls.Add(this.toytxt);
			this.MainBox.Controls.Add(this.MyLbl2);
			this.MainBox.Controls.Add(this.toxtxt);
			this.MainBox.Controls.Add(this.MyLbl1);
			this.MainBox.Controls.Add(this.Save);
			this.MainBox.Controls.Add(this.groupBox1);
			this.MainBox.Controls.Add(this.toztxt);
			this.MainBox.Controls.Add(this.MyLbl3);
			this.MainBox.Location = new System.Drawing.Point(8, 8);
			this.MainBox.Name = "MainBox";
			this.MainBox.Size = new System.Drawing.Size(200, 176);
			this.MainBox.TabIndex = 9;
			this.MainBox.TabStop = false;
			// 
			// toytxt
			// 
			this.toytxt.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.toytxt.Location = new System.Drawing.Point(24, 88);
			this.toytxt.Name = "toytxt";
			this.toytxt.Size = new System.Drawing.Size(168, 20);
			this.toytxt.TabIndex = 10;
			this.toytxt.Text = "*";
			// 
			// MyLbl2
			// 
			this.MyLbl2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.MyLbl2.Location = new System.Drawing.Point(8, 88);
			this.MyLbl2.Name = "MyLbl2";
			this.MyLbl2.Size = new System.Drawing.Size(32, 16);
			this.MyLbl2.TabIndex = 15;
			this.MyLbl2.Text = "Y:";
			// 
			// toxtxt
			// 
			this.toxtxt.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.toxtxt.Location = new System.Drawing.Point(24, 64);
			this.toxtxt.Name = "toxtxt";
			this.toxtxt.Size = new System.Drawing.Size(168, 20);
			this.toxtxt.TabIndex = 9;
			this.toxtxt.Text = "*";
			// 
			// MyLbl1
			// 
			this.MyLbl1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.MyLbl1.Location = new System.Drawing.Point(8, 64);
			this.MyLbl1.Name = "MyLbl1";
			this.MyLbl1.Size = new System.Drawing.Size(32, 16);
			this.MyLbl1.TabIndex = 14;
			this.MyLbl1.Text = "X:";
			// 
			// Save
			// 
			this.Save.Location = new System.Drawing.Point(8, 144);
			this.Save.Name = "Save";
			this.Save.Size = new System.Drawing.Size(184, 24);
			this.Save.TabIndex = 13;
			this.Save.Text = "Save";
			this.Save.Click += new System.EventHandler(this.Save_Click);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.label4);
			this.groupBox1.Controls.Add(this.ToTxt);
			this.groupBox1.Controls.Add(this.FromTxt);
			this.groupBox1.Location = new System.Drawing.Point(8, 8);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(184, 48);
			this.groupBox1.TabIndex = 12;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Change Range";
			// 
			// label4
			// 
			this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label4.Location = new System.Drawing.Point(80, 16);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(24, 16);
			this.label4.TabIndex = 2;
			this.label4.Text = "TO";
			// 
			// ToTxt
			// 
			this.ToTxt.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.ToTxt.Location = new System.Drawing.Point(104, 16);
			this.ToTxt.Name = "ToTxt";
			this.ToTxt.Size = new System.Drawing.Size(72, 20);
			this.ToTxt.TabIndex = 1;
			this.ToTxt.Text = "";
			// 
			// FromTxt
			// 
			this.FromTxt.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.FromTxt.Location = new System.Drawing.Point(8, 16);
			this.FromTxt.Name = "FromTxt";
			this.FromTxt.Size = new System.Drawing.Size(72, 20);
			this.FromTxt.TabIndex = 0;
			this.FromTxt.Text = "0";
			// 
			// toztxt
			// 
			this.toztxt.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.toztxt.Location = new System.Drawing.Point(24, 112);
			this.toztxt.Name = "toztxt";
			this.toztxt.Size = new System.Drawing.Size(168, 20);
			this.toztxt.TabIndex = 11;
			this.toztxt.Text = "*";
			// 
			// MyLbl3
			// 
			this.MyLbl3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.MyLbl3.Location = new System.Drawing.Point(8, 112);
			this.MyLbl3.Name = "MyLbl3";
			this.MyLbl3.Size = new System.Drawing.Size(32, 16);
			this.MyLbl3.TabIndex = 16;
			this.MyLbl3.Text = "Z:";
			// 
			// SmallBox
			// 
			this.SmallBox.Controls.Add(this.SaveSmall);
			this.SmallBox.Controls.Add(this.SmallY);
			this.SmallBox.Controls.Add(this.label1);
			this.SmallBox.Controls.Add(this.SmallX);
			this.SmallBox.Controls.Add(this.label2);
			this.SmallBox.Controls.Add(this.SmallZ);
			this.SmallBox.Controls.Add(this.label3);
			this.SmallBox.Controls.Add(this.SpawnCmb);
			this.SmallBox.Location = new System.Drawing.Point(8, 200);
			this.SmallBox.Name = "SmallBox";
			this.SmallBox.Size = new System.Drawing.Size(200, 160);
			this.SmallBox.TabIndex = 10;
			this.SmallBox.TabStop = false;
			this.SmallBox.Text = "View Spawn Points";
			// 
			// SaveSmall
			// 
			this.SaveSmall.Location = new System.Drawing.Point(8, 128);
			this.SaveSmall.Name = "SaveSmall";
			this.SaveSmall.Size = new System.Drawing.Size(184, 24);
			this.SaveSmall.TabIndex = 23;
			this.SaveSmall.Text = "Save Change";
			this.SaveSmall.Click += new System.EventHandler(this.SaveSmall_Click);
			// 
			// SmallY
			// 
			this.SmallY.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.SmallY.Location = new System.Drawing.Point(24, 80);
			this.SmallY.Name = "SmallY";
			this.SmallY.Size = new System.Drawing.Size(168, 20);
			this.SmallY.TabIndex = 18;
			this.SmallY.Text = "";
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label1.Location = new System.Drawing.Point(8, 80);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(32, 16);
			this.label1.TabIndex = 21;
			this.label1.Text = "Y:";
			// 
			// SmallX
			// 
			this.SmallX.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.SmallX.Location = new System.Drawing.Point(24, 56);
			this.SmallX.Name = "SmallX";
			this.SmallX.Size = new System.Drawing.Size(168, 20);
			this.SmallX.TabIndex = 17;
			this.SmallX.Text = "";
			// 
			// label2
			// 
			this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label2.Location = new System.Drawing.Point(8, 56);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(32, 16);
			this.label2.TabIndex = 20;
			this.label2.Text = "X:";
			// 
			// SmallZ
			// 
			this.SmallZ.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.SmallZ.Location = new System.Drawing.Point(24, 104);
			this.SmallZ.Name = "SmallZ";
			this.SmallZ.Size = new System.Drawing.Size(168, 20);
			this.SmallZ.TabIndex = 19;
			this.SmallZ.Text = "";
			// 
			// label3
			// 
			this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label3.Location = new System.Drawing.Point(8, 104);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(32, 16);
			this.label3.TabIndex = 22;
			this.label3.Text = "Z:";
			// 
			// SpawnCmb
			// 
			this.SpawnCmb.Location = new System.Drawing.Point(8, 24);
			this.SpawnCmb.Name = "SpawnCmb";
			this.SpawnCmb.Size = new System.Drawing.Size(184, 21);
			this.SpawnCmb.TabIndex = 0;
			this.SpawnCmb.Text = "Spawns";
			this.SpawnCmb.SelectedIndexChanged += new System.EventHandler(this.SpawnCmb_SelectedIndexChanged);
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(8, 184);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(200, 16);
			this.label5.TabIndex = 11;
			this.label5.Text = "\"*\" Means Selection Goes Unchanged";
			// 
			// StatusLbl
			// 
			this.StatusLbl.Location = new System.Drawing.Point(8, 360);
			this.StatusLbl.Name = "StatusLbl";
			this.StatusLbl.Size = new System.Drawing.Size(200, 16);
			this.StatusLbl.TabIndex = 12;
			// 
			// HEPlugin
			// 
			this.Controls.Add(this.StatusLbl);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.SmallBox);
			this.Controls.Add(this.MainBox);
			this.Name = "HEPlugin";
			this.Size = new System.Drawing.Size(336, 384);
			this.Load += new System.EventHandler(this.HEPlugin_Load);
			this.MainBox.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			this.SmallBox.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void HEPlugin_Load(object sender, System.EventArgs e)
		{
			

		}


		#region External Functions

		public bool LoadTag(int itemNumber) 
		{
			tag = map.Index.items[itemNumber]; 
			// The tag's meta offset minus SecondaryMagic gives the stream position that the
			// following Seek calls measure from.
			uint metaOffset = tag.metaoffset - map.SecondaryMagic;

			BinaryReader br = new BinaryReader(map.stream);
			br.BaseStream.Seek(metaOffset + 0x100, SeekOrigin.Begin);
			tCount = br.ReadUInt32();
			// The "to" box defaults to the last index, so the default range covers every entry.
			// For example, a count of 16 gives the range 0 to 15.
			ToTxt.Text = (tCount - 1).ToString();
			
			// Items are added in order, so each item's SelectedIndex is the same as its array
			// index.
			for (int c = 0; c < tCount; c++)
			{
				SpawnCmb.Items.Add(c);
			}
			br.BaseStream.Seek(metaOffset + 0x104, SeekOrigin.Begin);
			SpawnOffsets = br.ReadUInt32() - map.SecondaryMagic;

			// Each entry is 52 bytes, with X, Y and Z at +0, +4 and +8. For example, with
			// SpawnOffsets 0x2000, entry 2 starts at 0x2068.
			for (UInt32 i = SpawnOffsets, k = 0; i < SpawnOffsets + (52 * tCount); i = i + 52)
			{
				br.BaseStream.Seek(i, SeekOrigin.Begin);
				ArrayX[k] = br.ReadSingle();
				br.BaseStream.Seek(i + 0x4, SeekOrigin.Begin);
				ArrayY[k] = br.ReadSingle();
				br.BaseStream.Seek(i + 0x8, SeekOrigin.Begin);
				ArrayZ[k] = br.ReadSingle();
				k++;
			}


			return true;
		}
		#endregion
		
		private void SpawnCmb_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Shows the cached values, not a fresh read from the map.
			SmallX.Text = ArrayX[SpawnCmb.SelectedIndex].ToString();
			SmallY.Text = ArrayY[SpawnCmb.SelectedIndex].ToString();
			SmallZ.Text = ArrayZ[SpawnCmb.SelectedIndex].ToString();
		}

		/// <summary>
		/// Seeks to an absolute position and writes the float as 4 bytes.
		/// </summary>
		private void WriteData(BinaryWriter bw, long Offset, float tdata)
		{
			bw.BaseStream.Seek(Offset, SeekOrigin.Begin);
			bw.Write(tdata);
		}

		private void Save_Click(object sender, System.EventArgs e)
		{
			StatusLbl.Text = "Working...";
			try
			{
				if (FromTxt.Text == "")
				{
					StatusLbl.Text = "No From Value.";
					return;
				}
				if (ToTxt.Text == "")
				{
					StatusLbl.Text = "No To Value.";
					return;
				}
				// Checks run in order, and the first failure sets the status and returns. Equal
				// From and To values are rejected, so a single entry has to be changed with
				// SaveSmall. Text that is not a number throws, and the catch below handles it.
				if (Convert.ToInt32(FromTxt.Text) < 0)
				{
					StatusLbl.Text = "From Can't Be Less Than 0.";
					return;
				}
				if (Convert.ToInt32(ToTxt.Text) > tCount - 1)
				{
					StatusLbl.Text = "To Value is Greater Than Spawns.";
					return;
				}
				if (Convert.ToInt32(FromTxt.Text) == Convert.ToInt32(ToTxt.Text))
				{
					StatusLbl.Text = "Check From Value.";
					return;
				}
				if (Convert.ToInt32(FromTxt.Text) > Convert.ToInt32(ToTxt.Text))
				{
					StatusLbl.Text = "From Is Greater Than To.";
					return;
				}
				// A blank field is treated as "*", which leaves that axis unchanged.
				if (toxtxt.Text == "") toxtxt.Text = "*";
				if (toytxt.Text == "") toytxt.Text = "*";
				if (toztxt.Text == "") toztxt.Text = "*";
				// The range is inclusive: From 2 To 4 updates entries 2, 3 and 4. The whole table
				// is written back on each pass.
				for (int i = Convert.ToInt32(FromTxt.Text); i <= Convert.ToInt32(ToTxt.Text); i++)
				{
					if (toxtxt.Text != "*") ArrayX[i] = Convert.ToSingle(toxtxt.Text);
					if (toytxt.Text != "*") ArrayY[i] = Convert.ToSingle(toytxt.Text);
					if (toztxt.Text != "*") ArrayZ[i] = Convert.ToSingle(toztxt.Text);
					SaveChanges();
				StatusLbl.Text = "Range Changed";
				}
			}
			catch
			{
				StatusLbl.Text = "Unknow Error";
			}
		}

		private void SaveSmall_Click(object sender, System.EventArgs e)
		{
			StatusLbl.Text = "Working...";
			try
			{
				// -1 means no entry is selected.
				if (SpawnCmb.SelectedIndex == -1)
				{
					StatusLbl.Text = "Check Selection.";
					return;
				}
				// If a later field fails to parse, the earlier axes are already changed in memory
				// but are not written to the map.
				ArrayX[SpawnCmb.SelectedIndex] = Convert.ToSingle(SmallX.Text);
				ArrayY[SpawnCmb.SelectedIndex] = Convert.ToSingle(SmallY.Text);
				ArrayZ[SpawnCmb.SelectedIndex] = Convert.ToSingle(SmallZ.Text);
				SaveChanges();
				StatusLbl.Text = "Values Changed";
			}
			catch
			{
				StatusLbl.Text = "Unknow Error";
			}
		}
		private void SaveChanges()
		{
			int Count = 0;
			// Uses the same 52-byte stride as LoadTag and writes all three floats of every entry
			// from the arrays, whether or not they changed.
			for (long i = SpawnOffsets; i < SpawnOffsets + (52 * tCount); i = i + 52)
			{
				BinaryWriter bw = new BinaryWriter(map.stream);
				WriteData(bw, i, ArrayX[Count]);
				WriteData(bw, i + 4, ArrayY[Count]);
				WriteData(bw, i + 8, ArrayZ[Count]);
				Count++;
			}
		}

	}
}
