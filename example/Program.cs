using System;
using System.IO;
using RenbeZo.Helium.DB;
using RenbeZo.Helium.DB.COM;

// Uses the library as its COM client does: creates and connects the database file named on the
// command line, then prints the start page and the statistics page for user 1.
IBradevexDBLibrary library = new BradevexDBLibrary();
string error = library.InitGeneralHelper(Path.Combine(AppContext.BaseDirectory, "templates"));
if (error != String.Empty || !library.CreateNewDatabase(DatabaseType.DB_SQLSERVER_COMPACTSP3, args[0], "", "", "", "", 0))
{
    Console.Error.WriteLine(error + library.ErrorMessage);
    return 1;
}
library.ConnectDatabase(DatabaseType.DB_SQLSERVER_COMPACTSP3, args[0], "", "", "", "", 0);
Console.WriteLine(library.GetMIBStartPage(1));
Console.WriteLine(library.GetMIBStatisticsPage(1));
return 0;
