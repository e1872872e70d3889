// Stand-in for the outside DBPFInfo package viewer that the program starts from the grid's
// context menu: it prints the path it was given and whether that file starts with "DBPF".
using System;
using System.IO;
using System.Text;

namespace DBPFInfo
{
	internal class Program
	{
		private static int Main(string[] args)
		{
			if (args.Length == 0)
			{
				Console.WriteLine("usage: DBPFInfo <package>");
				return 1;
			}
			Console.WriteLine(args[0]);
			byte[] header = new byte[4];
			int read = 0;
			using (FileStream file = new FileStream(args[0], FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				read = file.Read(header, 0, 4);
			}
			bool isDbpf = read == 4 && Encoding.ASCII.GetString(header) == "DBPF";
			Console.WriteLine(isDbpf ? "DBPF package" : "not a DBPF package");
			return isDbpf ? 0 : 2;
		}
	}
}
