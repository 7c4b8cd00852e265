/*
 * Parses command-line arguments against a list of declared parameters, and prints help and
 * messages. Callers declare parameters with AddParam, and may add positional descriptions to
 * ValueDefs, before calling GetOptions, because option names are resolved against Params: a
 * case-insensitive exact name wins, otherwise a prefix must match exactly one parameter.
 * GetOptions stores each recognised option's converted value in its CmdArg.AktValue and collects
 * arguments without a leading '-' or '/' in Values. The indexer and GetAktParam read those values
 * back by the same name rules. All output goes through the replaceable Info, Warn and Error
 * delegates, and both a help request and an ambiguous option end the process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Helper.Extension;
using Helper.Utils;

namespace melvaVel.CmdLine
{
  /// <summary>
  /// verwaltet alle Parameter des CmdLine
  /// </summary>
  public class ProgMngr
      {
      public Action<string> DebugAction { get; set; }


      /// <summary>
      /// Writes a separator line whose '=' fill shrinks by the padded lengths of both texts, so the
      /// line stays 71 characters long while the padded texts together are shorter than 64.
      /// Example: text "Hilfe" becomes "  Hilfe  " (9 chars), the fill is 64-9=55, and the line is
      /// "#===" + 9 + 55 + "===". If the padded texts together exceed 64, the PadRight width turns
      /// negative and throws.
      /// </summary>
      public void WriteHeader(string text = "", string ende = "")
          {
          string tleft = text.Length > 0 ? "  " + text + "  " : "";
          string tright = ende.Length > 0 ? "  "+ende+"  " : "";
          string line = "=".PadRight(weite - tleft.Length - tright.Length, '=');
          line = "#===" + tleft + line + tright+"===";
          InfoAction?.Invoke(line);
          }
      

      /// <summary>
      /// Writes a sub-heading "+---  text  ---" filled with '-' to 46 characters (weite-18). With
      /// empty text the line is 46 dashes, and longer text is written unshortened.
      /// </summary>
      public void WriteHeader2(string text = "")
          {
          text = text.Length > 0 ? "+---" + "  " + text + "  ---" : "";
          InfoAction?.Invoke(text.PadRight(weite-18, '-'));
          }


      /// <summary>
      /// Indents by left spaces. Called with no arguments it writes an empty line, which the help
      /// layout uses as a spacer.
      /// </summary>
      public void WriteInfo(string text = "", int left = 0)
          {
          string sl = "".PadRight(left, ' ');
          InfoAction?.Invoke(sl+text);
          }


      /// <summary>
      /// Every line gets the same indentation and goes out as a separate InfoAction call.
      /// </summary>
      public void WriteInfo(IEnumerable<string> zeilen, int left = 0)
          {
          string sl = "".PadRight(left, ' ');
          foreach (var z in zeilen)
              {
              InfoAction?.Invoke(sl + z);
              }
          }


      /// <summary>
      /// Debug output uses InfoAction, not a channel of its own. The prefixes ';', '*' and '!' mark
      /// the message kind when all three delegates share the console.
      /// </summary>
      public void WriteDebug(string text = "") { InfoAction?.Invoke("; " + text); }
      public void WriteWarn(string text = "") { WarnAction?.Invoke("* " + text); }
      public void WriteError(string text = "") { ErrorAction?.Invoke("! " + text); }


      /// <summary>
      /// Ends the process through Environment.Exit after the optional message, so nothing after a
      /// call runs. GetOptions uses code 1000 after help and 0 after an ambiguous option.
      /// </summary>
      public void Stop(string txt = "", int ret=0)
          {
          if (txt?.Length > 0)
              WriteInfo(txt);
          Environment.Exit(ret);
          }


        /// <summary>
        /// Each channel defaults to the console. Assigning null silences it, because every writer
        /// calls it with ?.Invoke.
        /// </summary>
        public Action<string> InfoAction { get; set; } = Console.WriteLine;
        public Action<string> WarnAction { get; set; } = Console.WriteLine;
        public Action<string> ErrorAction { get; set; } = Console.WriteLine;

        /// <summary>
        /// Params keeps declarations in AddParam order, which decides the help layout and which
        /// entry wins when names repeat. Values receives positional arguments in command-line
        /// order. ValueDefs is read only by ShowHelp, which lists its entries as [Opt1], [Opt2] and
        /// so on.
        /// </summary>
        public List<CmdArg> Params { get; protected set; } = new List<CmdArg>();
        public List<string> Values { get; protected set; } = new List<string>();
        public List<string> ValueDefs { get; protected set; } = new List<string>();

          public string LastError { get; protected set; } = "";


        #region + M E T H O D S ++++++++++++++++++++++++++++++++++++
        /// <summary>
        /// Raw argument array. Element 0 is taken as the program path and is never parsed as an
        /// option.
        /// </summary>
        protected string[] cmdArgs;
        /// <summary>
        /// Base line width for WriteHeader and WriteHeader2.
        /// </summary>
        private readonly int weite = 64;


        /// <summary>
        /// Without an array, the process's own arguments are used, and their first element is the
        /// executable path. An array passed in must follow the same layout, because GetOptions
        /// skips its first element.
        /// </summary>
        public ProgMngr(string[] args = null)
            {
            cmdArgs = args ?? Environment.GetCommandLineArgs();
            }


        /// <summary>
        /// Set by GetOptions from element 0, without directory and extension. It appears in the
        /// usage line and the ambiguity error, and is empty until GetOptions runs.
        /// </summary>
        protected string progName = "";


        /// <summary>
        /// Parameterbeschreibung hinzufuegen
        /// </summary>
        public void AddParam(string name, string description, char typ, object def=null )
            {
            // Duplicate names are not checked. Later lookups return the first declaration with a
            // given name.
            CmdArg par = new CmdArg(name, description, typ, def);
            Params.Add(par);
            }
        
        
        /// <summary>
        /// Prints a title header with the major version, the assembly description split on '\n', a
        /// framed usage line, one row per parameter and a footer with Version. It then waits for a
        /// key directly on the console, bypassing InfoAction.
        /// </summary>
        public void ShowHelp()
            {
            int left = 3;
            string obj = $"V {ralneVel.aktVersion.MajorVersion}";

            WriteHeader(Tools.AssemblyTitle+" "+obj, 
                                "");

            if (Tools.AssemblyDescription?.Length > 0)
                {
                WriteInfo();

                var zeilen = Tools.AssemblyDescription.Split('\n');
                WriteInfo(zeilen, left);
                }

            // Builds the usage line from each parameter's type code. Example: Datei (text), Anz
            // ('I') and Test ('B') plus ValueDefs ["Pfad"] give "-Datei=Arg -Anz=Zahl -Test
            // [Opt1]=Pfad".
            StringBuilder sb = new StringBuilder();
            string sbz = "";
            if (Params.Count > 0)
                {
                foreach (var val in Params)
                    {
                    switch (val.Typ)
                        {
                        case 'B':
                            sbz = val.Name;
                            break;
                        case 'D':
                            sbz = val.Name + "=Datum";
                            break;
                        case 'I':
                            sbz = val.Name + "=Zahl";
                            break;
                        default:
                            sbz = val.Name + "=Arg";
                            break;
                        }
                    sb.Append("-" + sbz + " ");
                    }
                }
            // Argumente ohne Namen  [CR] [Speicher=ip]
            for (int i = 0; i < ValueDefs.Count; i++)
                {
                sb.Append(string.Format("[Opt{0}]={1} ", i+1, ValueDefs[i]));
                }

            sbz = sb.ToString().TrimEnd();
            if (sbz.Length > 0)
                {
                WriteInfo();
                sbz = progName + " " + sbz;
                // The dash frame is four characters longer than the usage line and starts two
                // columns to its left.
                WriteInfo("".PadRight(sbz.Length + 4, '-'), left-2);
                WriteInfo(sbz, left);
                WriteInfo("".PadRight(sbz.Length + 4, '-'), left-2);
                }

            if (Params.Count > 0)
                {
                WriteInfo("Argumente", left);
                foreach (var val in Params)
                    {
                    string defVal = "";
                    if (val.Default != null)
                        defVal = val.Default.ToString();
                    defVal = "[" + defVal + "]";
                    // Columns: the name is padded to 12, and longer names push the row right. The
                    // description is cut or padded to exactly 40. The default appears in brackets,
                    // right-aligned to 20, and a null default shows as "[]".
                    WriteInfo("- " + val.Name.PadRight(12) + " " + val.Description.PadRight(40).Substring(0, 40) + " " + defVal.PadLeft(20), left);
                    }
                }
            WriteInfo();
            WriteHeader( Tools.AssemblyTitle, Version);
            WriteInfo();
            Console.WriteLine("Weiter mit <CR>");
            Console.ReadKey();
            }

        /// <summary>
        /// liefert die Namen aller Parameter, die mit key beginnen, bei exaktem Namen nur diesen
        /// </summary>
        List<string> CountRelevant(string key)
            {
            List<string> gefunden = new List<string>();
            foreach (var param in Params)
                {
                // An exact match, ignoring case, ends the search at once, so a name that is a
                // prefix of another stays reachable. With Datei and DateiAlt, "datei" yields
                // [Datei], while "dat" yields both and is ambiguous.
                if (param.Name.ToUpper() == key.ToUpper())
                    return new List<string> { param.Name };
                if (param.Name.ToUpper().StartsWith(key.ToUpper()))
                    gefunden.Add(param.Name);
                }
            // Empty when nothing matches. An empty key matches every parameter by prefix.
            return gefunden;
            }



        /// <summary>
        /// zerlegt den Kommandozeilen-String in Params und value
        /// -param value -para3  value -para5 -para8 -para =value
        /// return:   false = Hilfe angezeigt oder Kommando nicht eindeutig
        /// </summary>
        public bool GetOptions()
            {
            // An empty array has nothing to parse and counts as success. progName then stays
            // empty.
            if (cmdArgs==null || cmdArgs.Length==0) return true;


            progName = Path.GetFileNameWithoutExtension(cmdArgs[0]);
            // show Help
            foreach (var item in cmdArgs)
                {
                // Help is checked over the whole array, including element 0, before any option is
                // parsed, so a help marker anywhere wins over the other arguments. ShowHelp waits
                // for a key, then Stop ends the process, so the return is not reached.
                if (item == "?" || item == "-?" || item == "--?" || item == "/?")
                    {
                    ShowHelp();
                    Stop("", 1000);
                    return false;
                    }
                }
            // Starts at 1 to skip the program path.
            for (int i = 1; i < cmdArgs.Length; i++)
                {
                var arg = cmdArgs[i];
                if (arg.StartsWith("-") || arg.StartsWith("/"))
                    {
                    string option = "";
                    string wert = "";
                    //
                    // verify that the parameter has two parts (the name and the value)
                    if (arg.Contains("="))
                        {
                        // Only the first two '=' segments are used: "-Datei=a=b" gives option
                        // DATEI and value "a". The name is upper-cased after TrimAll.
                        string[] tmp = arg.Substring(1).Split("=");
                        option = tmp[0].TrimAll().ToUpper();
                        wert = tmp[1];
                        }
                    else    // nonvalue-option => 
                        option = arg.Substring(1).TrimAll().ToUpper();


                    List<string> gefunden = CountRelevant(option);
                    int count = gefunden.Count;
                    // Unknown options are skipped without a message.
                    if (count == 0) continue;   // Option existien nicht
                    // falls nur ein COmmandoteil gefunden wird, darf er nur den abgekuerzten Text haben
                    if (count==1)
                        {
                        // gefunden[0] is a full declared name, so FindParam resolves it by exact
                        // match.
                        CmdArg param = FindParam(gefunden[0]);
                        if (param==null) continue;
                        switch (param.Typ)
                            {
                            // Any value after '=' is ignored for flags, so "-Test=false" still
                            // toggles the default.
                            case 'B': // true / false
                                // Flags toggle their default (none counts as false); with a non-bool
                                // default this cast throws.
                                param.AktValue = !((bool?)param.Default ?? false);
                                break;
                            case 'D': // Datum
                                // Date and number options pass the raw text to the ToDateTime and
                                // ToInt helpers. For an option given without '=', that text is
                                // empty.
                                DateTime? datum = null;
                                if (wert!=null)
                                    datum = wert.ToDateTime();
                                param.AktValue = datum;
                                break;
                            case 'I': // Zahl
                                int zahl = 0;
                                if (wert != null)
                                    zahl = wert.ToInt();
                                param.AktValue = zahl;
                                break;
                            default:
                                // Any other type code stores the raw text, or "" when no '=' was
                                // given.
                                param.AktValue = wert;
                                break;
                            }
                        }
                    else
                        {
                        // For an ambiguous prefix, all candidates are listed, for example "-DAT
                        // ==> [Datei DateiAlt]", and then the process ends with code 0.
                        StringBuilder sb = new StringBuilder();
                        foreach (var item in gefunden)
                            {
                            sb.Append(item+" ");
                            }
                        WriteError(progName + ": Keine eindeutiges Kommando: -"+option+" ==> [" + sb.ToString().TrimEnd() + "]");
                        Stop();
                        return false;
                        }
                    }
                else
                    {
                    // Positional arguments are kept in order. A value written after an option with
                    // a space ("-Datei a") lands here, not in the option.
                    Values.Add(arg);
                    }
                }
            return true;
            }


        /// <summary>
        /// gibt den AktValue als String
        /// </summary>
        public string GetAktParam(string Name)
            {
            // Returns null when the name is unknown or ambiguous, or when the current value is
            // null, as for an option declared without a default and not given.
            object akt = this[Name];
            if (akt != null)
                return akt.ToString();
            return null;
            }

        
        /// <summary>
        /// Resolves an exact name, or a prefix only when it is unique; otherwise it returns null.
        /// </summary>
        private CmdArg FindParam(string Name)
            {
            // Null or empty names return null instead of matching every parameter by prefix.
            if (Name?.Length > 0)
                {
                List<string> liste = CountRelevant(Name);
                // No match or several matches yield null without an error, unlike in GetOptions.
                if (liste.Count == 1)
                    {
                    foreach (var param in Params)
                        {
                        if (param.Name.ToUpper() == liste[0].ToUpper())
                            return param;
                        }
                    }
                }
            return null;
            }


        /// <summary>
        /// Read-only lookup by the same exact-or-unique-prefix rule. It returns the typed AktValue
        /// (bool, DateTime?, int or string), or the declared default if the option was not given.
        /// </summary>
        public object this[string name]
            {
            get
                {
                    CmdArg param = FindParam(name);
                    if (param != null)
                        return param.AktValue;
                    return null;
                }
            }

        /// <summary>
        /// Footer text shown at the end of the help screen.
        /// </summary>
        public static string Version { get; protected set; } = "quavator systems  11.2018";

        #endregion


    }
}
