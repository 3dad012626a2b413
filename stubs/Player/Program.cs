// The start: does the Unity player's part - data folder, boot scene, frames - and runs the commands read from the
// file given as argument, else from standard input.
using System;
using System.IO;
using UnityEngine;

namespace Player
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			string dataDir = "data", commandsFile = null;
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--data" && i + 1 < args.Length)
					dataDir = args[++i];
				else
					commandsFile = args[i];
			}
			Engine.PersistentDataPath = dataDir;
			Directory.CreateDirectory(Engine.PersistentDataPath);
			Scenes.Register();
			Engine.LoadScene("Boot");
			TextReader input = commandsFile != null ? new StreamReader(commandsFile) : Console.In;
			string line;
			while ((line = input.ReadLine()) != null)
			{
				if (!Commands.Run(line, Console.Out))
					return 0;
			}
			Engine.Quit();
			return 0;
		}
	}
}
