/*
 * Supplies InternalAudioEvent instances through an ObjectFactory built on the container, with an
 * initial size of ten unless another is given.
 */
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Factories;

namespace Source.Core.Audio
{
	public sealed class InternalAudioEventFactory : ObjectFactory<InternalAudioEvent>
	{
	    public InternalAudioEventFactory(IContainer container, int initialSize = 10) 
            : base(container, initialSize)
	    {
	    } 
	}
}
