using System;
using System.Linq;
using System.IO;

namespace TorvoTro.OFE.Data
{
    public class Localization : DataTree
    {
        private Localization() : base() { }
        /// <summary>
        /// Loads a file from a path relative to the 'text' folder in the User Data area, but checks the language setting first
        /// (eg if you call FromFile("generic/credits"), but language is currently set to "de", it loads from:
        /// [User Data]/text/de/generic/credits, but if that didn't exist then the default language is searched for, eg [User Data]/text/en/generic/credits[extension]).
        /// </summary>
        /// <example>
        /// "credits" (in other words, a file that's in local.text/en/credits.ext) will be found if your language is set to "de" and there's no local.text/de/credits.ext; en is the default set in <see cref="OpenFeatEx.Localize.Language.Default"/>.
        /// </example>
        public Localization(string file) : base()
        {
            // The path is built as Core.Directory/BaseFolder/language ISO code in lower case/file.
            // For example, "generic/credits" in German becomes .../text/de/generic/credits.
            string localizedDir = Path.Combine(Core.Directory, BaseFolder, Language.Set.ISOCode.ToLowerInvariant(), file);
            string defaultDir = Path.Combine(Core.Directory, BaseFolder, Language.Default.ISOCode.ToLowerInvariant(), file);
            // The set language's path is used when a file is there: the name as given, or, when it
            // has no extension, with an OFEdata extension. Otherwise the default language's is loaded.
            if (!Path.HasExtension(localizedDir) || File.Exists(localizedDir))
                foreach (string ext in OFEdata.Extensions.Prepend(string.Empty))
                    if (File.Exists(localizedDir + ext))
                    {
                        Load(localizedDir);
                        return;
                    }
            Load(defaultDir);
        }
        
        /// <summary>
        /// Loads a file from a path relative to the 'text' folder in the User Data area, but checks the language setting first
        /// (eg if you call FromFile("generic/credits"), but language is currently set to "de", it loads from:
        /// [User Data]/text/de/generic/credits, but if that didn't exist then the default language is searched for, eg [User Data]/text/en/generic/credits[extension]).
        /// </summary>
        /// <example>
        /// "credits" (in other words, a file that's in local.text/en/credits.ext) will be found if your language is set to "de" and there's no local.text/de/credits.ext; en is the default set in <see cref="OpenFeatEx.Localize.Language.Default"/>.
        /// </example>
        public static Localization FromFile(string file) { return new Localization(file); }
        public static Localization FromFileInBackground(string file)
        {
            Localization loc = new Localization();
            string localizedDir = Path.Combine(Core.Directory, BaseFolder, Language.Set.ISOCode.ToLowerInvariant(), file);
            string defaultDir = Path.Combine(Core.Directory, BaseFolder, Language.Default.ISOCode.ToLowerInvariant(), file);
            // The language choice follows the same rules as the constructor, but loading is
            // started with LoadInBackground, so loc is returned before its data is filled in.
            if (!Path.HasExtension(localizedDir) || File.Exists(localizedDir))
                foreach (string ext in OFEdata.Extensions.Prepend(string.Empty))
                    if (File.Exists(localizedDir + ext))
                    {
                        loc.LoadInBackground(localizedDir);
                        return loc;
                    }
            loc.LoadInBackground(defaultDir);
            return loc;
        }

        /// <summary>
        /// Default is "text/".
        /// </summary>
        public static string BaseFolder = "text";
    }
}
