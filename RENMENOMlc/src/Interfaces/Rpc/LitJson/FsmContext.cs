/*
 * Holds a lexer reference together with next-state, return and stack fields.
 */
namespace RENMENO.Mlc.Interfaces.Rpc.LitJson
{
    internal class FsmContext
    {
        public Lexer L;
        public int NextState;
        public bool Return;
        public int StateStack;
    }
}
