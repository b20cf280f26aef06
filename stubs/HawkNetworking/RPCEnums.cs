// Stand-in for the RPC enums of the HawkNetworking library (the game's networking). On this one
// machine what counts is whether a value includes this machine (Server or Owner) or not (Others).
using System;

namespace HawkNetworking
{
    [Flags]
    public enum RPCRecievers
    {
        // The server: this machine, the host.
        Server = 1,

        // The remote peers only, never the sender: never this machine.
        Others = 2,

        // The object's owner: this machine, which owns every object.
        Owner = 4,

        // Every client, this machine's own included.
        AllClients = Others | Owner,

        // The server and every client. Buffering changes nothing here: no peer joins later.
        All = Server | Others | Owner
    }

    // Every mask the files give guards a client RPC that the server sends: the sender must be the
    // server.
    [Flags]
    public enum RPCValidateMask
    {
        NONE = 0,
        Server = 1
    }
}
