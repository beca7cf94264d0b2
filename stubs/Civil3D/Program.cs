// Stand-in for Civil 3D, the host: it loads the subassembly DLL named on the command line,
// creates Subassembly.PlantingArea and makes the calls the host makes when it lays the subassembly out.
using System;
using System.Reflection;

namespace Civil3D
{
	internal class Program
	{
		private static void Main(string[] args)
		{
			Type subassemblyType = Assembly.LoadFrom(args[0]).GetType("Subassembly.PlantingArea", true);
			object subassembly = Activator.CreateInstance(subassemblyType);
			foreach (string call in new string[] {"GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw"})
				subassemblyType.GetMethod(call).Invoke(subassembly, null);
		}
	}
}
