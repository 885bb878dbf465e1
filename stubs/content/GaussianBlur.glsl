uniform vec4 ps_uniforms_vec4[30];
uniform sampler2D ps_s0;
varying vec4 vTexCoord0;
void main()
{
    vec4 c = vec4(0.0);
    for (int i = 0; i < 15; i++)
        c += texture2D(ps_s0, vTexCoord0.xy + ps_uniforms_vec4[15 + i].xy) * ps_uniforms_vec4[i].x;
    gl_FragColor = c;
}
