// Shaders\Particle, pixel stage: ColorTexture x Color, alpha faded by Life (additive blending in the passes).
// ps_uniforms_vec4[0].xyz = Color, ps_uniforms_vec4[1].x = Life; ps_s0 = ColorTexture.
#ifdef GL_ES
precision mediump float;
precision mediump int;
#endif

uniform vec4 ps_uniforms_vec4[2];
uniform sampler2D ps_s0;
varying vec4 vFrontColor;
varying vec4 vTexCoord0;

void main()
{
    vec4 texel = texture2D(ps_s0, vTexCoord0.xy);
    float life = clamp(ps_uniforms_vec4[1].x, 0.0, 1.0);
    gl_FragColor = vec4(texel.rgb * ps_uniforms_vec4[0].xyz, texel.a * vFrontColor.a * life);
}
