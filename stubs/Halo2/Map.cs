// Stand-in for the host editor's Halo 2 map library (Halo2.dll), which can't be had:
// only what HEPlugin calls. It opens a map file and reads its header and tag index.
using System;
using System.IO;

namespace Halo2
{
	public class MapIndexItem
	{
		public string type;
		public uint metaoffset;
	}

	public class MapIndex
	{
		public MapIndexItem[] items;
	}

	public class Map
	{
		public FileStream stream;
		public MapIndex Index;
		public uint SecondaryMagic;

		// The five flags are the host library's own load options; this stand-in has no use for them.
		public void Open(string filename, bool flag1, bool flag2, bool flag3, bool flag4, bool flag5)
		{
			stream = new FileStream(filename, FileMode.Open, FileAccess.ReadWrite);
			BinaryReader br = new BinaryReader(stream);
			stream.Seek(0x10, SeekOrigin.Begin);
			uint indexOffset = br.ReadUInt32();
			uint indexSize = br.ReadUInt32();

			stream.Seek(indexOffset, SeekOrigin.Begin);
			uint primaryMagic = br.ReadUInt32() - (indexOffset + 32);
			stream.Seek(indexOffset + 8, SeekOrigin.Begin);
			uint itemsOffset = br.ReadUInt32() - primaryMagic;
			stream.Seek(indexOffset + 24, SeekOrigin.Begin);
			uint count = br.ReadUInt32();

			Index = new MapIndex();
			Index.items = new MapIndexItem[count];
			stream.Seek(itemsOffset, SeekOrigin.Begin);
			for (int i = 0; i < count; i++)
			{
				char[] tagClass = br.ReadChars(4);
				Array.Reverse(tagClass);
				Index.items[i] = new MapIndexItem();
				Index.items[i].type = new string(tagClass);
				br.ReadUInt32(); // tag id
				Index.items[i].metaoffset = br.ReadUInt32();
				br.ReadUInt32(); // meta size
			}
			SecondaryMagic = Index.items[0].metaoffset - (indexOffset + indexSize);
		}

		public void Close()
		{
			stream.Close();
		}
	}
}
