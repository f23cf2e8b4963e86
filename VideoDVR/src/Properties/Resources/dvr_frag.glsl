#version 330
// Casts a ray from the camera through this fragment of the box and composites the volume's
// samples front to back. The linked alpha shader gives each sample's opacity.
in vec3 ex_Position;
out vec4 out_Color;

uniform sampler3D Volume;
uniform vec3 VolumeExtent;
uniform vec3 CameraPosition;
uniform vec4 BlendColor;
uniform mat4 ModelMatrix;
uniform float SampleDistance;
uniform float SampleDistanceRef;
uniform sampler2D TransferFunction;
uniform bool TransferFunctionEnabled;
uniform float SelectedSlice;
uniform float SliceContext;

float alpha(vec3 texCoord);

void main(void)
{
    // The box is drawn in model space, so the camera is brought there too.
    vec3 camera = (inverse(ModelMatrix) * vec4(CameraPosition, 1.0)).xyz;
    vec3 step = normalize(ex_Position - camera) * SampleDistance;
    vec3 pos = ex_Position;
    vec4 color = vec4(0.0);

    for (int i = 0; i < 1000; i++)
    {
        vec3 tc = pos / VolumeExtent + 0.5;
        // The first sample lies on the box's face, where rounding can put tc a hair outside.
        if (any(lessThan(tc, vec3(-0.001))) || any(greaterThan(tc, vec3(1.001))))
            break;

        float sampleAlpha = alpha(tc);
        // Opacity is given per SampleDistanceRef, so it is corrected for the actual step.
        float a = 1.0 - pow(1.0 - sampleAlpha, SampleDistance / SampleDistanceRef);
        vec3 rgb = TransferFunctionEnabled
            ? texture(TransferFunction, vec2(sampleAlpha, 0.5)).rgb
            : texture(Volume, tc).rgb;
        if (SelectedSlice >= 0.0 && abs(tc.z - SelectedSlice) <= SliceContext)
            rgb = mix(rgb, BlendColor.rgb, BlendColor.a);

        color.rgb += (1.0 - color.a) * a * rgb;
        color.a += (1.0 - color.a) * a;
        if (color.a > 0.99)
            break;
        pos += step;
    }
    out_Color = color;
}
