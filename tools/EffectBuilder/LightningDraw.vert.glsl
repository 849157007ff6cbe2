// Shaders\LightningDraw, vertex stage: Position x World x View x Projection.
// vs_uniforms_vec4[0..3] = World, [4..7] = View, [8..11] = Projection (one column per vec4).
// Attributes: vs_v0 = Position0, vs_v1 = TextureCoordinate0
// (x: 0 at the bolt's start .. 1 at its end; y: 0 .. 1 across the bolt, its core at 0.5).
#ifdef GL_ES
precision highp float;
precision mediump int;
#endif

uniform vec4 vs_uniforms_vec4[12];
uniform vec4 posFixup;
attribute vec4 vs_v0;
attribute vec4 vs_v1;
varying vec4 vTexCoord0;

void main()
{
    vec4 world = vec4(dot(vs_v0, vs_uniforms_vec4[0]), dot(vs_v0, vs_uniforms_vec4[1]),
        dot(vs_v0, vs_uniforms_vec4[2]), dot(vs_v0, vs_uniforms_vec4[3]));
    vec4 view = vec4(dot(world, vs_uniforms_vec4[4]), dot(world, vs_uniforms_vec4[5]),
        dot(world, vs_uniforms_vec4[6]), dot(world, vs_uniforms_vec4[7]));
    gl_Position.x = dot(view, vs_uniforms_vec4[8]);
    gl_Position.y = dot(view, vs_uniforms_vec4[9]);
    gl_Position.z = dot(view, vs_uniforms_vec4[10]);
    gl_Position.w = dot(view, vs_uniforms_vec4[11]);
    vTexCoord0 = vec4(vs_v1.xy, 0.0, 0.0);

    // MonoGame's OpenGL fix-up: flip for render targets, half-pixel offset, depth 0..1 to -1..1.
    gl_Position.y = gl_Position.y * posFixup.y;
    gl_Position.xy += posFixup.zw * gl_Position.ww;
    gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}
