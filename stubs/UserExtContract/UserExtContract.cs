// Stand-in for the host program's UserExtContract assembly, which can't be had here. PriveZa's
// report scripts are compiled against it (ReportHelper takes it from the loaded assemblies), and
// their added code casts the host's document to WHOkna.IOknaDocument. PriveZa's using lines name
// its namespaces UserExtContract and com.zalvilor.userextconsts.
namespace WHOkna
{
    /// <summary>A document of the host program, as report scripts see it.</summary>
    public interface IOknaDocument
    {
    }
}

namespace UserExtContract
{
    /// <summary>Marks the contract assembly; the host loads it before reports are hooked.</summary>
    public static class Contract
    {
    }
}

namespace com.zalvilor.userextconsts
{
    public static class UserExtConsts
    {
    }
}
