#version 330
// Alpha shader: the same opacity everywhere.
uniform float Alpha;

float alpha(vec3 texCoord)
{
    return Alpha;
}
