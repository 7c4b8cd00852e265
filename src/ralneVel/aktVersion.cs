/*
 * Static version numbers. MajorVersion drives the server folder and the default versions.
 */
namespace ralneVel
    {
    public class aktVersion
        {
        public static int Release = 324;
        public static int MajorVersion = 16;
        public static string Text = "";
        } 
    }
