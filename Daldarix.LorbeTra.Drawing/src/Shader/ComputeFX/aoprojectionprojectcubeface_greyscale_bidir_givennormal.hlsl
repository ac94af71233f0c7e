// Blank placeholder: the compute shader aoprojectionprojectcubeface_greyscale_bidir_givennormal.hlsl is not in this tree.
