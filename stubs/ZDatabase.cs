// Stand-in for the ZDatabase plug-in: DialogScript only imports its namespace, which needs a type
// to exist across assemblies; nothing of it is used.
namespace ZDatabase
{
    class Placeholder { }
}
