/*
 * Component whose render tree is always empty.
 */
using Microsoft.AspNetCore.Components;

namespace GarraRex.Components;

public class _Imports : ComponentBase
{
	protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
	{
	}
}
