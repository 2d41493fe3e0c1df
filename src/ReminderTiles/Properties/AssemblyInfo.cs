using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;

// General Information about an assembly is controlled through the following
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.
[assembly: AssemblyTitle("ReminderTiles")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("Northwind Labs")]
[assembly: AssemblyProduct("Reminder Tiles")]
[assembly: AssemblyCopyright("Copyright © Northwind Labs")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

// Setting ComVisible to false makes the types in this assembly not visible
// to COM components.  If you need to access a type in this assembly from
// COM, set the ComVisible attribute to true on that type.
[assembly: ComVisible(false)]

// The following GUID is for the ID of the typelib if this project is exposed to COM
[assembly: Guid("61103764-fc99-4f9d-9e4f-39146e951e81")]

// The version comes from AppVersionInfo (src/AppVersionInfo.cs).
[assembly: AssemblyVersion(AppVersionInfo.FourPartVersion)]
[assembly: AssemblyFileVersion(AppVersionInfo.FourPartVersion)]
[assembly: NeutralResourcesLanguageAttribute("en-US")]
