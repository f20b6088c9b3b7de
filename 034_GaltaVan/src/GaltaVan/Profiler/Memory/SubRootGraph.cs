using System;
using System.Collections.Generic;

using GaltaVan;
using GaltaVan.Collections;

namespace GaltaVan.Profiler.Memory
{
   /// <summary>
   /// Represents a sub graph of a root graph. 
   /// </summary>
   public class SubRootGraph<T>
      where T : IEquatable<T>
   {
      /// <summary>
      /// Returns false if the node was already in the set.
      /// </summary>
      public bool AddNode( GraphNode<T> node )
      {
         return nodes.Add( node );
      }

     /// <summary>
     /// GraphEdge is a struct, so set membership depends on its default value equality over the two
     /// nodes and the data reference.
     /// </summary>
     public bool AddEdge( GraphEdge<T> edge )
      {
         return edges.Add( edge );
      }
   
       /// <summary>
       /// Gets the nodes in this graph.
       /// </summary>
       /// <value>
       /// The nodes.
       /// </value>
       public ICollection<GraphNode<T>> Nodes
       {
          get { return nodes; }
       }
       
       /// <summary>
       /// Gets the edges in this graph.
       /// </summary>
       /// <value>
       /// The edges.
       /// </value>
       public ICollection<GraphEdge<T>> Edges
       {
          get { return edges; }
       }
   
       
       /// <summary>
       /// Unions the specified other.
       /// </summary>
       /// <param name="other">The other.</param>
       public void Union( SubRootGraph<T> other )
       {
          Check.RequireNotNull( other, nameof( other ) );
   
          foreach( GraphEdge<T> edge in other.Edges )
             this.edges.Add( edge );
   
         foreach( GraphNode<T> node in other.Nodes )
             nodes.Add( node );
       }

       /// <summary>
       /// Intersects the specified other.
       /// </summary>
       /// <param name="other">The other.</param>
       public void Intersect( SubRootGraph<T> other )
       {
          Check.RequireNotNull( other, nameof( other ) );
   
          // Keeps only the edges and nodes this graph shares with other; other itself is not
          // changed.
          edges.RemoveNotContaining( other.edges );
          nodes.RemoveNotContaining( other.nodes );
       }
   
       private SetWrapper<GraphNode<T>> nodes = new SetWrapper<GraphNode<T>>();
       private SetWrapper<GraphEdge<T>> edges = new SetWrapper<GraphEdge<T>>();

    }

    public class GraphNodeEventArgs<T> : EventArgs
        where T : IEquatable<T>
    {
        private GraphNode<T> node;
        internal GraphNodeEventArgs( GraphNode<T> node )
        {
            this.node = node;
        }

        public GraphNode<T> Node
        {
            get
            {
                return node;
            }
        }
    }
}
