/*
 * Prints a scene graph as an indented tree, one node name per line, with children two spaces
 * deeper than their parent and visited depth first.
 */
using System;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Sharp3D.Math.Core;

using Aardvark.Sdk.UI;
using Aardvark.Sdk;

namespace FractalTerrainDemo
{
  public class Traverser
  {
    protected MatrixStack world_transform;

    public Traverser()
    {
      world_transform = new MatrixStack();
    }

    public void print_scenegraph(INode scenegraph_node)
    {
      __traverse__(scenegraph_node, "");
    }

    /// <summary>
    /// Recursion follows get_children, so a node that is its own descendant would recurse until the
    /// stack overflows.
    /// </summary>
    protected void __traverse__(INode node, string indentation)
    {
      Console.WriteLine(indentation+node.get_name());
      string child_indentation = indentation + "  ";
      foreach (INode child in node.get_children()) {
        __traverse__(child, child_indentation);
      }
    }
  }
}
