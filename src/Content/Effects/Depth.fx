// Depth of the scene from the light, drawn into the shadow map (SurfaceFormat.Single, red channel).

float4x4 world;
float4x4 lightViewProjection;

struct VS_OUTPUT
{
    float4 position : POSITION;
    float4 depthPosition : TEXCOORD0;
};

VS_OUTPUT VS_Depth(float4 position : POSITION)
{
    VS_OUTPUT OUT;
    OUT.position = mul(mul(position, world), lightViewProjection);
    OUT.depthPosition = OUT.position;
    return OUT;
}

float4 PS_Depth(VS_OUTPUT IN) : COLOR
{
    return float4(IN.depthPosition.z / IN.depthPosition.w, 0.0f, 0.0f, 1.0f);
}

technique Depth
{
    pass
    {
        VertexShader = compile vs_2_0 VS_Depth();
        PixelShader = compile ps_2_0 PS_Depth();
    }
}
