/*
 * A single-method test that decides whether an arbitrary object meets some condition.
 */
namespace com.daldarix.bipplatform
{
    public interface IPredicate
    {
        bool Match(object what);
    }
}
