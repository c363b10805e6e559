// Lambert lighting of the colour map under the directional light. The shadowed techniques compare
// the pixel's depth from the light with the shadow map: once, or averaged over a 2x2 or 3x3 kernel
// of texels (percentage-closer filtering).

float4x4 world;
float4x4 view;
float4x4 projection;
float4x4 lightViewProjection;
float4x4 textureScaleBias;
float depthBias;
float texelSize;
float3 lightDir;
float4 lightColor;
float4 materialAmbient;
float4 materialDiffuse;
texture colorMap;
texture shadowMap;

sampler colorMapSampler = sampler_state
{
    Texture = <colorMap>;
    MinFilter = Linear;
    MagFilter = Linear;
    MipFilter = Linear;
};

sampler shadowMapSampler = sampler_state
{
    Texture = <shadowMap>;
    MinFilter = Point;
    MagFilter = Point;
    MipFilter = None;
    AddressU = Clamp;
    AddressV = Clamp;
};

struct VS_INPUT
{
    float4 position : POSITION;
    float3 normal : NORMAL;
    float2 texCoord : TEXCOORD0;
};

struct VS_OUTPUT
{
    float4 position : POSITION;
    float2 texCoord : TEXCOORD0;
    float3 normal : TEXCOORD1;
    float4 lightPosition : TEXCOORD2;
};

VS_OUTPUT VS_Lambert(VS_INPUT IN)
{
    VS_OUTPUT OUT;
    float4 worldPosition = mul(IN.position, world);
    OUT.position = mul(mul(worldPosition, view), projection);
    OUT.texCoord = IN.texCoord;
    OUT.normal = mul(IN.normal, (float3x3)world);
    // Position in the shadow map: texture coordinates in xy, depth from the light in z.
    OUT.lightPosition = mul(mul(worldPosition, lightViewProjection), textureScaleBias);
    return OUT;
}

// 1 where the texel at the offset sees the pixel from the light, 0 where something is nearer.
float Lit(float4 lightPosition, float2 offset)
{
    float2 texCoord = lightPosition.xy / lightPosition.w + offset;
    float depth = lightPosition.z / lightPosition.w - depthBias;
    return (tex2D(shadowMapSampler, texCoord).r < depth) ? 0.0f : 1.0f;
}

float4 Shade(VS_OUTPUT IN, float light)
{
    float nDotL = saturate(dot(normalize(IN.normal), -lightDir));
    float4 color = materialAmbient + materialDiffuse * lightColor * nDotL * light;
    return color * tex2D(colorMapSampler, IN.texCoord);
}

float4 PS_Lambert(VS_OUTPUT IN) : COLOR
{
    return Shade(IN, 1.0f);
}

float4 PS_LambertWithShadows(VS_OUTPUT IN) : COLOR
{
    return Shade(IN, Lit(IN.lightPosition, float2(0.0f, 0.0f)));
}

float4 PS_LambertWithShadows2x2PCF(VS_OUTPUT IN) : COLOR
{
    float light = 0.0f;
    for (int y = 0; y < 2; y++)
        for (int x = 0; x < 2; x++)
            light += Lit(IN.lightPosition, float2(x, y) * texelSize);
    return Shade(IN, light / 4.0f);
}

float4 PS_LambertWithShadows3x3PCF(VS_OUTPUT IN) : COLOR
{
    float light = 0.0f;
    for (int y = -1; y <= 1; y++)
        for (int x = -1; x <= 1; x++)
            light += Lit(IN.lightPosition, float2(x, y) * texelSize);
    return Shade(IN, light / 9.0f);
}

technique Lambert
{
    pass
    {
        VertexShader = compile vs_2_0 VS_Lambert();
        PixelShader = compile ps_2_0 PS_Lambert();
    }
}

technique LambertWithShadows
{
    pass
    {
        VertexShader = compile vs_2_0 VS_Lambert();
        PixelShader = compile ps_2_0 PS_LambertWithShadows();
    }
}

technique LambertWithShadows2x2PCF
{
    pass
    {
        VertexShader = compile vs_2_0 VS_Lambert();
        PixelShader = compile ps_2_0 PS_LambertWithShadows2x2PCF();
    }
}

technique LambertWithShadows3x3PCF
{
    pass
    {
        VertexShader = compile vs_3_0 VS_Lambert();
        PixelShader = compile ps_3_0 PS_LambertWithShadows3x3PCF();
    }
}
