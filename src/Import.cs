/*
 * Finds importer plug-ins and runs them. Each non-abstract subclass of HMMImporter in a folder's
 * DLLs is created once and listed in load order. An import runs the importer chosen by list
 * position or by DLL file name, handing it the listener stored by setListener.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using RenbeZo.Helium.DB.ThirdParty;

namespace RenbeZo.Helium.DB.ThirdParty
{
    // Importer plug-ins (third-party DLLs) derive from this class.
    public abstract class HMMImporter
    {
        public abstract string ImporterName { get; }

        // The file name of the DLL that the importer was loaded from.
        public string Filename { get; set; }

        /// <summary>
        /// Receives the framework's listener as it is at call time, which is null if setListener
        /// was never called.
        /// </summary>
        public abstract bool Import(RenbeZo.Helium.DB.Import.IHMMImportNotification listener);
    }
}

namespace RenbeZo.Helium.DB.Import
{
    public interface IHMMImportNotification
    {
        void ImportNotification(int NotifyCode, String StringValue);
    }

    public class HMMImporterFramework
    {
        /// <summary>
        /// Kept in load order; positions index getImporter and ImportData.
        /// </summary>
        private readonly List<HMMImporter> importers = new List<HMMImporter>();
        private IHMMImportNotification listener;

        public void setListener(IHMMImportNotification listener)
        {
            this.listener = listener;
        }

        // Keeps one instance of each importer type found in the DLLs of the folder.
        public void loadAvailableImporters(string path)
        {
            // Clearing first makes a reload replace the list rather than add to it.
            importers.Clear();
            // Only *.dll files directly in the folder are scanned, and each is loaded into the
            // process with Assembly.LoadFrom.
            foreach (string file in Directory.GetFiles(path, "*.dll"))
                foreach (Type type in Assembly.LoadFrom(file).GetTypes())
                    if (type.IsSubclassOf(typeof(HMMImporter)) && !type.IsAbstract)
                    {
                        // Needs a public parameterless constructor; IsSubclassOf also admits
                        // indirect subclasses.
                        HMMImporter importer = (HMMImporter)Activator.CreateInstance(type);
                        // Only the file name without its folder is kept, and ImportDataByFilename
                        // matches that form.
                        importer.Filename = Path.GetFileName(file);
                        importers.Add(importer);
                    }
        }

        public int importerCount() => importers.Count;

        /// <summary>
        /// An index outside 0 to importerCount()-1 throws ArgumentOutOfRangeException from the
        /// list.
        /// </summary>
        public HMMImporter getImporter(int index) => importers[index];

        public bool ImportData(int index) => importers[index].Import(listener);

        /// <summary>
        /// Uses the first importer loaded from that file, and returns false when none matches.
        /// </summary>
        public bool ImportDataByFilename(string filename) =>
            importers.FirstOrDefault(i => i.Filename == filename)?.Import(listener) ?? false;
    }
}
