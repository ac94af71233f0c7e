// Blank placeholder: the compute shader postprocess.hlsl is not in this tree.
