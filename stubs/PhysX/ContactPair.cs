// Stand-in for PhysX.Net (managed wrapper of the native PhysX engine): one pair of touching shapes of a contact report.
namespace PhysX
{
    public class ContactPair
    {
        public Shape Shape1 { get; set; }
    }
}
