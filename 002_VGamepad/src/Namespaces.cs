// Namespaces that the pages import but that hold no types.
namespace AppState
{
}

namespace VGamepad.NetWork
{
}

namespace VGamepad.Data
{
}

namespace VGamepad.Model
{
}
