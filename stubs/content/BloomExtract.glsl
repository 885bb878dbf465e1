uniform vec4 ps_uniforms_vec4[1];
uniform sampler2D ps_s0;
varying vec4 vTexCoord0;
void main()
{
    float t = ps_uniforms_vec4[0].x;
    gl_FragColor = clamp((texture2D(ps_s0, vTexCoord0.xy) - t) / (1.0 - t), 0.0, 1.0);
}
