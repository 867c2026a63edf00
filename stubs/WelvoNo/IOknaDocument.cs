// Stand-in for the host program's WelvoNo assembly, which can't be had here.
// IWHOknaPrintSupport.GetCurrentOknaDoc returns this type; report scripts see it as the
// contract's WHOkna.IOknaDocument, so it is that interface too.
namespace WelvoNo
{
    public interface IOknaDocument : WHOkna.IOknaDocument
    {
    }
}
