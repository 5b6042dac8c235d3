/*
 * Abstract command base that adds nothing beyond passing its id to LoggerCommand.
 */
namespace Caltetix.Protocol
{
    public abstract class Lc2Response:LoggerCommand
    {
        protected Lc2Response(string id) : base(id){}
    }
}
