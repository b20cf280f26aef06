// Stand-in for the RPC enums of the HawkNetworking library (the game's networking). The files spell
// each value several ways; the spellings are aliases of a few flags, and on this one machine what
// counts is whether a value includes this machine (Server or Owner) or not (Others).
using System;

namespace HawkNetworking
{
    [Flags]
    public enum RPCRecievers
    {
        // The server: this machine, the host.
        Server = 1,
        SERVER = Server,
        server = Server,
        Host = Server,
        SERVER_HOST = Server,

        // The remote peers only, never the sender: never this machine. SCOPE_SERVER too: with it
        // the server sends the peers what it has already done itself.
        Others = 2,
        SCOPE_SERVER = Others,
        AllButSender = Others,

        // The object's owner: this machine, which owns every object.
        Owner = 4,
        Me = Owner,

        // Every client, this machine's own included; (RPCRecievers)6 in SpaceRobotFactory_RobotPartProductionLine.
        AllClients = Others | Owner,
        ALL_CLIENTS = AllClients,
        Observers = AllClients,
        RESEND_TO_CLIENTS_ON_SERVER = AllClients,

        // The server and every client. Buffering changes nothing here: no peer joins later.
        All = Server | Others | Owner,
        ALL = All,
        all = All,
        Everyone = All,
        ALL_PEERS = All,
        ServerAndClients = All,
        Multicast = All,
        MODE_FROM_SERVER_INCLUDING_SELF = All,
        AllBuffered = All,
        AllBufferedLast = All,
        EveryoneBuffered = All
    }

    // Every mask the files give guards a client RPC that the server sends: the sender must be the
    // server. The files name that one rule twenty ways; (RPCValidateMask)1 is it too.
    [Flags]
    public enum RPCValidateMask
    {
        NONE = 0,
        IGNORE_VALIDATION = NONE,

        Server = 1,
        SERVER = Server,
        server = Server,
        ServerOnly = Server,
        REQUIRE_SERVER = Server,
        FromServer = Server,
        EXECUTOR_FROM_SERVER = Server,
        SERVER_OWNED = Server,
        Authority = Server,
        ClientIsHost = Server,
        Self = Server,
        Local = Server,
        IS_CLIENT = Server,
        FromClient = Server,
        Client = Server,
        ClientCallOnly = Server,
        ClientsOnlyMask = Server,
        AllClients = Server,
        CanValidate = Server,
        AllValidation = Server,
        DisconnectIfInvalid = Server
    }
}
