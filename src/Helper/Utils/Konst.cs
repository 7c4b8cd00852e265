/*
 * Shared string constants: the company name, which matches the folder name Dir appends to system
 * paths, a short fixed token and a long block of placeholder text.
 */
namespace Helper.Utils
{
    public class Konst
    {
        // Firma
        public const string K_Firma = "quavator systems";
        public const string K_AllIn = "AllIn";

        public const string K_Lorem =  @"lorem ipsum dolor sit amet, consetetur sadipscing elitr, sed diam nonumy eirmod tempor invidunt ut labore et dolore magna aliquyam erat, sed diam voluptua.At vero eos et accusam et justo duo dolores et ea rebum.Stet clita kasd gubergren, no sea takimata sanctus est Lorem ipsum dolor sit amet. Lorem ipsum dolor sit amet, consetetur sadipscing elitr, sed diam nonumy eirmod tempor invidunt ut labore et dolore magna aliquyam erat, sed diam voluptua.At vero eos et accusam et justo duo dolores et ea rebum. Stet clita kasd gubergren, no sea takimata sanctus est Lorem ipsum dolor sit amet";
    }
}
