#version 330
// Passes the line's position and texture coordinate through.
layout(location = 0) in vec4 in_Position;
layout(location = 1) in vec2 in_TexCoord;

out vec2 ex_TexCoord;

void main(void)
{
    gl_Position = in_Position;
    ex_TexCoord = in_TexCoord;
}
