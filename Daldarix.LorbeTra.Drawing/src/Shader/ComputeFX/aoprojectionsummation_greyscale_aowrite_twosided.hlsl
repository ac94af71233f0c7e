// Blank placeholder: the compute shader aoprojectionsummation_greyscale_aowrite_twosided.hlsl is not in this tree.
