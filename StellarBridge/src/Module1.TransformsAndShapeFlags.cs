internal partial class Module1
{
    internal static unsafe void ApplyMatrix(Stellar.awf* keyframe, float* matrix)
    {
        // The keyframe is first resolved through mdl, and mij applies the matrix to that result;
        // the overload below skips mdl and passes the Transformation straight to mij.
        mij(mdl(keyframe), matrix);
    }

    internal static unsafe void ApplyMatrix(Stellar.data.keyframe.Transformation* dst, float* matrix)
    {
        mij(dst, matrix);
    }

    internal static unsafe void ApplyTransform(Stellar.awf* keyframe, Stellar.Position* pos, Stellar.Rotation* rot, Stellar.Scaling* scaling, Stellar.Position* pivot)
    {
        mhf(mdl(keyframe), pos, rot, scaling, pivot);
    }

    internal static unsafe Stellar.ks* SetShapeFlag(Stellar.ks* flags, Stellar.ShapeFlag flag, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool value)
    {
        // Sets or clears the flag bits in place, treating the flags as an int bitmask: with flags
        // 5 and flag 2, true gives 7, while false leaves 5 because that bit was already clear. The
        // same pointer is returned so calls can be chained.
        if (value)
        {
            *(int*)flags = *(int*)flags | (int)flag;
        }
        else
        {
            *(int*)flags = *(int*)flags & ~(int)flag;
        }

        return flags;
    }

    internal static unsafe Stellar.detail.ValuePtr* CopyValuePointer2(Stellar.detail.ValuePtr* target, Stellar.detail.ValuePtr* other)
    {
        long current = *(long*)target;
        long incoming = *(long*)other;
        *(long*)target = incoming;
        // A null incoming pointer yields 0 rather than 0 - 48; otherwise the address passed to
        // stlrValueCopy is 48 bytes below the stored one, and the same offset is applied to the
        // old value before it is destroyed.
        long value = incoming != 0L ? incoming - 48L : 0L;
        stlrValueCopy((stlrValue_t*)value);
        if (current != 0L)
        {
            // The old value is released only after the new one is copied, so assigning a value
            // to itself does not free it first.
            stlrValueDestroy((stlrValue_t*)(current - 48L));
        }

        return target;
    }

    internal static unsafe StellarValueUnman* InitializeValueFromMaterial(StellarValueUnman* value, Stellar.TextureHandle* material)
    {
        // ikv fills the caller's value from the material, and the same pointer is returned.
        ikv(material, (Stellar.Value*)value);
        return value;
    }
}
