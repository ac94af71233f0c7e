// Blank placeholder: the shader library allshaders.fx is not in this tree; parsing it yields no fragments.
