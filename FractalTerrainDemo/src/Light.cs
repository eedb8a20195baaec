/*
 * Holds the settings of one fixed-function Direct3D light and copies them into the device slot
 * numbered no when apply is called. The two static properties each return a new preset: a downward
 * directional light in slot 0 and a point light ten units up in slot 1, so both can be active at
 * once.
 */
using System;
using Sharp3D.Math.Core;
using Microsoft.DirectX.Direct3D;
using System.Drawing;

namespace FractalTerrainDemo
{
  public class Light
  {
    /// <summary>
    /// Device light slot that apply writes to.
    /// </summary>
    public int      no;
    
    public LightType  type;
    public Color      ambient;
    public Color      diffuse;
    public V3f       direction;
    public bool       enabled;
    public V3f      position;

    public static Light TopDirectional
    {
      get
      {
        return new Light {
          type      = LightType.Directional,
          ambient   = Color.DarkGray,
          diffuse   = Color.White,
          direction = new V3f(0,-1,0),
          enabled   = true,
        };
      }
    }

    public static Light Point
    {
      get
      {
        return new Light {
          type      = LightType.Point,
          ambient   = Color.DarkGray,
          diffuse   = Color.White,
          enabled   = true,
          position  = new V3f(0, 10, 0),
          direction = new V3f(0,-1,0),
          no        = 1
        };
      }
    }

    /// <summary>
    /// Defaults to a directional light in slot 0 shining along -z; position keeps its default
    /// value.
    /// </summary>
    public Light()
    { 
      no        = 0;
      enabled   = true;
      type      = LightType.Directional;
      ambient   = Color.DarkGray;
      diffuse   = Color.White;
      direction = new V3f(0,0,-1);
    }

    public void apply(Device device)
    {
      device.Lights[no].Type      = type;
      device.Lights[no].Ambient   = ambient;
      device.Lights[no].Diffuse   = diffuse;
      device.Lights[no].Direction = to_Vector3(direction);
      device.Lights[no].Enabled   = enabled;
      device.Lights[no].Position  = to_Vector3(position);
      // Specular reuses the diffuse color.
      device.Lights[no].Specular  = diffuse;
      device.Lights[no].Falloff = 1.0f;
      device.Lights[no].Range = 1000.0f;
      device.Lights[no].Attenuation0 = 1.0f;

      // Update commits the settings written above to the device.
      device.Lights[no].Update();
    }
    private Microsoft.DirectX.Vector3 to_Vector3(V3f v)
    {
      return new Microsoft.DirectX.Vector3(v.m_x, v.m_y, v.m_z);
    }
  }
}
