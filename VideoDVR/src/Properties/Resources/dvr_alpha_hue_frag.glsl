#version 330
// Alpha shader: opacity by hue, the angle of the sample's chroma (BT.601 U, V) in [-PI, PI].
// HueRange is a trapezoid: 0 outside [x, w], rising over [x, y], 1 over [y, z], falling over [z, w].
uniform sampler3D Volume;
uniform vec4 HueRange;
uniform float AlphaMax;

float alpha(vec3 texCoord)
{
    vec3 c = texture(Volume, texCoord).rgb;
    float y = dot(c, vec3(0.299, 0.587, 0.114));
    float h = atan(0.877 * (c.r - y), 0.492 * (c.b - y));

    float a;
    if (h < HueRange.x || h > HueRange.w)
        a = 0.0;
    else if (h < HueRange.y)
        a = (h - HueRange.x) / (HueRange.y - HueRange.x);
    else if (h <= HueRange.z)
        a = 1.0;
    else
        a = (HueRange.w - h) / (HueRange.w - HueRange.z);
    return a * AlphaMax;
}
