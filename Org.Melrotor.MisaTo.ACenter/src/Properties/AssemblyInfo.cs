using System.Runtime.InteropServices;

// Product code of the suite (Program.misato_code): the updater asks for the updates of this code.
[assembly: Guid("6c1f0e52-8a3d-4b7e-9f21-3d5a7c9e0b14")]
