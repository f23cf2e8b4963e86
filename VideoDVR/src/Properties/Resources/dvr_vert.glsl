#version 330
// Places a corner of the volume's box on screen and hands its model-space position on to dvr_frag.
layout(location = 0) in vec4 in_Position;

uniform mat4 ModelMatrix;
uniform mat4 ViewMatrix;
uniform mat4 ProjectionMatrix;

out vec3 ex_Position;

void main(void)
{
    ex_Position = in_Position.xyz;
    gl_Position = ProjectionMatrix * ViewMatrix * ModelMatrix * in_Position;
}
