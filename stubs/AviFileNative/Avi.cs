// Stand-in for the native AVI file of the writer over Video for Windows (avifil32, not to be had): it holds only the address of its state block.
internal unsafe struct Avi
{
	public void* State;
}
