// Shaders\Particle, vertex stage.
// vs_uniforms_vec4[0..3] = WvpXf (one column per vec4, as MonoGame uploads a matrix).
// Attributes: vs_v0 = Position0, vs_v1 = Color0, vs_v2 = TextureCoordinate0 (VertexPositionColorTexture).
#ifdef GL_ES
precision highp float;
precision mediump int;
#endif

uniform vec4 vs_uniforms_vec4[4];
uniform vec4 posFixup;
attribute vec4 vs_v0;
attribute vec4 vs_v1;
attribute vec4 vs_v2;
varying vec4 vFrontColor;
varying vec4 vTexCoord0;

void main()
{
    gl_Position.x = dot(vs_v0, vs_uniforms_vec4[0]);
    gl_Position.y = dot(vs_v0, vs_uniforms_vec4[1]);
    gl_Position.z = dot(vs_v0, vs_uniforms_vec4[2]);
    gl_Position.w = dot(vs_v0, vs_uniforms_vec4[3]);
    vFrontColor = vs_v1;
    vTexCoord0 = vec4(vs_v2.xy, 0.0, 0.0);

    // MonoGame's OpenGL fix-up: flip for render targets, half-pixel offset, depth 0..1 to -1..1.
    gl_Position.y = gl_Position.y * posFixup.y;
    gl_Position.xy += posFixup.zw * gl_Position.ww;
    gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}
