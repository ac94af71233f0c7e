// Stand-in for the input product structure of the native Spatial InterOp SDK (not to be had): an opaque type the importer only holds a pointer to.
internal struct SPAIopInputProductStructure
{
}
