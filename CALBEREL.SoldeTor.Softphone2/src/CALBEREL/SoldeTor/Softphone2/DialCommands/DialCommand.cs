/*
 * Holds one parsed dial-string command: its type and the text argument that follows it.
 */
namespace CALBEREL.SoldeTor.Softphone2.DialCommands
{
    public class DialCommand
    {
        public DialCommandType CommandType { get; set; }
        public string Argument { get; set; }
    }
}
