// Blank placeholder: the compute shader shprojectionprojectcubeface_greyscale_bidir_givennormal.hlsl is not in this tree.
