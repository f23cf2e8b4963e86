#version 330
// Alpha shader: dY squared (BT.601) between the sample and the same pixel of the
// reference image, clamped to [0, 1].
uniform sampler3D Volume;
uniform sampler2D Reference;

vec3 yuv(vec3 c)
{
    float y = dot(c, vec3(0.299, 0.587, 0.114));
    return vec3(y, 0.492 * (c.b - y), 0.877 * (c.r - y));
}

float alpha(vec3 texCoord)
{
    vec3 d = yuv(texture(Volume, texCoord).rgb) - yuv(texture(Reference, texCoord.xy).rgb);
    return clamp(d.x * d.x, 0.0, 1.0);
}
