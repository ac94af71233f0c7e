// Stand-in for the product-structure importer of the native Spatial InterOp SDK (not to be had): an opaque type the importer only holds a pointer to.
internal struct SPAIopProductStructureImporter
{
}
