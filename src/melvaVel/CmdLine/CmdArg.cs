/*
 * Describes one command-line parameter: its name, its help text, a type code that ProgMngr reads
 * ('B', 'D', 'I', anything else as text), a default, and a current value that starts as the
 * default.
 */
namespace melvaVel.CmdLine
{
  /// <summary>
  /// Beschreibung eines Parameters der CmdLine
  /// </summary>
  public class CmdArg
      {
      public char Typ { get; private set; }
      public string Name { get; private set; } = "";
      public string Description { get; private set; } = "";
      public object Default { get; private set; } = "";
      public object AktValue { get; set; } = "";


      public CmdArg(string name, string description = "", char typ = 'S', object def = null)
          {
          Name = name;
          Description = description;
          Default = def;
          AktValue = def;
          Typ = typ;
          }


      public override string ToString()
          {
          // An empty current value, such as a text option given without '=', displays the default
          // instead.
          string wert = (AktValue ?? "").ToString();
          if (wert.Length == 0)
              wert = (Default ?? "").ToString();
          return Name + "=" + Description + " ==> " + wert;
          }
      }
}
