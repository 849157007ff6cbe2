// Shaders\LightningDraw, pixel stage: StartColor on the core -> EndColor at the edges, fading from the core
// to the edges as (1 - distance from core) ^ FallOffPower; premultiplied alpha.
// ps_uniforms_vec4[0].xyz = StartColor, [1].xyz = EndColor, [2].x = FallOffPower.
#ifdef GL_ES
precision mediump float;
precision mediump int;
#endif

uniform vec4 ps_uniforms_vec4[3];
varying vec4 vTexCoord0;

void main()
{
    float core = clamp(1.0 - abs(vTexCoord0.y * 2.0 - 1.0), 0.0001, 1.0);
    vec3 color = mix(ps_uniforms_vec4[1].xyz, ps_uniforms_vec4[0].xyz, core);
    float intensity = pow(core, max(ps_uniforms_vec4[2].x, 0.0001));
    gl_FragColor = vec4(color * intensity, intensity);
}
