// Stand-in for the CAD vault's client interop (EPDM.Interop.epdm, not served): the base interfaces that the embedded interop fragments of the data card view extend; no members are called on them.
namespace EPDM.Interop.epdm
{
    public interface IEdmVault6
    {
    }

    public interface IEdmFile5
    {
    }

    public interface IEdmFile13 : IEdmFile5
    {
    }

    public interface IEdmFolder5
    {
    }

    public interface IEdmFolder9 : IEdmFolder5
    {
    }

    public interface IEdmCardView5
    {
    }

    public interface IEdmCardView61 : IEdmCardView5
    {
    }

    public interface EdmCallback
    {
    }
}
