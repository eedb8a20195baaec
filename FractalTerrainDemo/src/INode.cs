/*
 * Contract for a renderable tree node with a name and child nodes.
 */
using System;
using System.Collections.Generic;
using Microsoft.DirectX.Direct3D;

namespace FractalTerrainDemo
{
    public interface INode
    {
        void render(Device device);
        String get_name();
        List<INode> get_children();
    }
}
