// Stand-in for the native encoder settings of the AVI writer (Video for Windows, not to be had): there is no encoder to set up.
internal struct AviEncodingInformation
{
}
