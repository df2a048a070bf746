/* Stands in for UnityEngine.Playables: a graph of playables, each with inputs, a local time and
 * (for a ScriptPlayable) its behaviour object. It only holds what is built into it; nothing
 * evaluates the graph unless the host calls the behaviours itself. */
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public interface IExposedPropertyTable { }
    public interface IPlayableAsset { }

    public struct FrameData { }

    public class PlayableBehaviour
    {
        public virtual void OnGraphStart(Playable playable) { }
        public virtual void ProcessFrame(Playable playable, FrameData info, object playerData) { }
        internal PlayableBehaviour Copy() => (PlayableBehaviour)MemberwiseClone();
    }

    internal class PlayableNode
    {
        public PlayableGraph graph;
        public readonly List<PlayableNode> inputs = new List<PlayableNode>();
        public bool hasOutput;
        public double time;
        public PlayableBehaviour behaviour;
    }

    public struct Playable
    {
        internal PlayableNode node;
        internal Playable(PlayableNode node) { this.node = node; }
        public PlayableGraph GetGraph() => node.graph;
        public int GetInputCount() => node.inputs.Count;
        public Playable GetInput(int inputPort) => new Playable(node.inputs[inputPort]);
        public double GetTime() => node.time;
        public void SetTime(double time) { node.time = time; }
    }

    public struct PlayableGraph
    {
        private List<PlayableNode> nodes;
        private IExposedPropertyTable resolver;

        public static PlayableGraph Create(IExposedPropertyTable resolver = null) => new PlayableGraph { nodes = new List<PlayableNode>(), resolver = resolver };

        /// <summary>The index-th playable that is nobody's input.</summary>
        public Playable GetRootPlayable(int index)
        {
            foreach (var n in nodes) if (!n.hasOutput && index-- == 0) return new Playable(n);
            return default;
        }

        public IExposedPropertyTable GetResolver() => resolver;

        /// <summary>Makes source the destination's input at that port (what a timeline does with each clip).</summary>
        public bool Connect(Playable source, int sourceOutputPort, Playable destination, int destinationInputPort)
        {
            destination.node.inputs[destinationInputPort] = source.node;
            source.node.hasOutput = true;
            return true;
        }

        internal PlayableNode Add(PlayableBehaviour behaviour, int inputCount)
        {
            var node = new PlayableNode { graph = this, behaviour = behaviour };
            nodes.Add(node);
            for (int i = 0; i < inputCount; i++) { var input = new PlayableNode { graph = this, hasOutput = true }; nodes.Add(input); node.inputs.Add(input); }
            return node;
        }
    }

    public struct ScriptPlayable<T> where T : PlayableBehaviour, new()
    {
        private PlayableNode node;

        /// <summary>A playable whose behaviour is a copy of template (a new T when none).</summary>
        public static ScriptPlayable<T> Create(PlayableGraph graph, T template, int inputCount = 0)
        {
            T behaviour = template == null ? new T() : (T)template.Copy();
            return new ScriptPlayable<T> { node = graph.Add(behaviour, inputCount) };
        }

        public static ScriptPlayable<T> Create(PlayableGraph graph, int inputCount = 0) => Create(graph, (T)null, inputCount);

        public T GetBehaviour() => node.behaviour as T;

        public static implicit operator Playable(ScriptPlayable<T> playable) => new Playable(playable.node);
        public static explicit operator ScriptPlayable<T>(Playable playable) => new ScriptPlayable<T> { node = playable.node };
    }

    public abstract class PlayableAsset : ScriptableObject, IPlayableAsset
    {
        public abstract Playable CreatePlayable(PlayableGraph graph, GameObject owner);
    }
}

namespace UnityEngine
{
    /// <summary>A reference to a scene object; resolves to defaultValue (no property table lookup).</summary>
    [System.Serializable]
    public struct ExposedReference<T> where T : Object
    {
        public Object defaultValue;
        public T Resolve(Playables.IExposedPropertyTable resolver) => defaultValue as T;
    }
}
