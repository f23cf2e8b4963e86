#version 330
// Writes to red the mean alpha of one frame: texCoord.x along the line is the frame's z, and the
// linked alpha shader is sampled at the centre of every pixel of that frame.
in vec2 ex_TexCoord;
out vec4 out_Color;

uniform vec3 VolumePixelSize;

float alpha(vec3 texCoord);

void main(void)
{
    int width = int(VolumePixelSize.x);
    int height = int(VolumePixelSize.y);
    float sum = 0.0;
    for (int j = 0; j < height; j++)
        for (int i = 0; i < width; i++)
            sum += alpha(vec3((i + 0.5) / VolumePixelSize.x, (j + 0.5) / VolumePixelSize.y, ex_TexCoord.x));
    out_Color = vec4(sum / (VolumePixelSize.x * VolumePixelSize.y), 0.0, 0.0, 1.0);
}
