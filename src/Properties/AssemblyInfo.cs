using System.Reflection;
using SuperMap.RealEstate.Launcher;

[assembly: AssemblyTitle("Launcher")]
[assembly: AssemblyProduct("Launcher")]
[assembly: AssemblyVersion(AssemblyVersionCtrl.Version)]
[assembly: AssemblyFileVersion(AssemblyCtrl.Version)]
