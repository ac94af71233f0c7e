//
// Emission
//
public class StellarEmission : EmissionHandleBase
{
    /// <summary>
    /// Reinterprets the inherited native pointer as an emission pointer, without a null check.
    /// </summary>
    public unsafe Stellar.Emission* GetUnmanaged()
    {
        return (Stellar.Emission*)(_unmanaged);
    }
};
