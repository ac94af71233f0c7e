// Blank placeholder: the compute shader shprojectionsummation_greyscale_shwrite_twosided.hlsl is not in this tree.
