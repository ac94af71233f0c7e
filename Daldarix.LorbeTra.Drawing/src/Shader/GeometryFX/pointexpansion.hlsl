// Blank placeholder: the geometry shader pointexpansion.hlsl is not in this tree.
