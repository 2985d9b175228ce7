using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Server.Plugins.TagCombinationsStore.Models;

namespace Oblatix.ManicTime.Plugins.TagCombinationsStore
{
	public interface ITagCombinationStore
	{
		Task SaveAsync(StoredTagCombinations tagCombinationList, CancellationToken cancellationToken = default(CancellationToken));

		Task<StoredTagCombinations> GetAsync(CancellationToken cancellationToken = default(CancellationToken));

		Task DeleteAsync(CancellationToken cancellationToken = default(CancellationToken));

		Task<string> GetETagAsync(CancellationToken cancellationToken = default(CancellationToken));
	}
}
