// Blank placeholder: the compute shader shprojectionsummation_greyscale_twosided.hlsl is not in this tree.
