/*
 * Lists the command names that lead each pipe message, before its first '|'.
 */
namespace ZalvaVia.MessageManager
{
    public enum NamedPipeCommand : uint
    {
        Ping = 0,
        RegisterClient = 1,
        SendTaskStatusToClient = 2,
        ResetConfig = 3,
        InvalidCommand = 4
    }
}
