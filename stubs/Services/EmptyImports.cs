// Stand-in for libraries the game imports but never uses (BestHTTP, OdinSerializer, MasterAudio, RSG): empty namespaces.
namespace BestHTTP
{
    internal class Placeholder { }
}

namespace OdinSerializer
{
    internal class Placeholder { }
}

namespace DarkTonic.MasterAudio
{
    internal class Placeholder { }
}

namespace RSG
{
    internal class Placeholder { }
}
