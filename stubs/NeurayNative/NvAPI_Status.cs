// Stand-in for the status code of NVIDIA's NVAPI (not to be had), which the native neuray library hands on unchanged from its GPU query.
public enum NvAPI_Status
{
}
