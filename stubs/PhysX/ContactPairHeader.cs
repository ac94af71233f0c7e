// Stand-in for PhysX.Net (managed wrapper of the native PhysX engine): the header passed with a contact report.
namespace PhysX
{
    public class ContactPairHeader
    {
    }
}
