/*
 * List of entity methods, filled once at construction with every method EntityFunctionsEnumerable
 * yields, in its order; the enumerator is disposed afterwards.
 */
using Entities.Abstractions;
using Entities.Abstractions.Generics;
using Entities.Enumerators;

namespace Studio2.Scripts.Models.Sources
{
	public class EntityMethodWrapperDataSource : EventList<EntityMethod>
	{
		public EntityMethodWrapperDataSource()
		{
			var enumerable = new EntityFunctionsEnumerable();
			using var enumerator = enumerable.GetEnumerator();
			while (enumerator.MoveNext())
			{
				Add(enumerator.Current);
			}
		}
    }
}
