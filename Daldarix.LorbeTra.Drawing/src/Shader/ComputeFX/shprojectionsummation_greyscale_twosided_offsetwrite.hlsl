// Blank placeholder: the compute shader shprojectionsummation_greyscale_twosided_offsetwrite.hlsl is not in this tree.
