/*
 * Shows, for the item given by ParentUUID, either a notice that a watchdog is set with a link to
 * remove it, or a link to add one. OnInitializedAsync loads any existing watchdog from cookies
 * into the watchDog field, and BuildRenderTree reads that field to choose the branch. addDog
 * prompts for an e-mail and validates it before creating the watchdog. removeDog asks for
 * confirmation before removing it. Both set or clear the field and then re-render.
 */
using System;
using System.Threading.Tasks;
using Develope.Web.Components;
using GarraRex.Models.Contents;
using GarraRex.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace GarraRex.Components;

public class WatchDogComponent : FrontComponentBase
{
	/// <summary>
	/// Null means no watchdog is set for this item. A successful create replaces it and a
	/// successful remove clears it.
	/// </summary>
	private WatchDog? watchDog;

	protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
	{
		__builder.OpenElement(0, "div");
		__builder.AddAttribute(1, "class", "watch-dog");

		// With a blank ParentUUID only the empty wrapper div renders. Each branch uses its own
		// fixed sequence numbers so the renderer can diff them.
		if (!String.IsNullOrWhiteSpace(ParentUUID))
		{
			if (watchDog != null)
			{
				__builder.OpenElement(2, "span");
				__builder.AddAttribute(3, "class", "dog-active");
				__builder.AddMarkupContent(4, "Hlídací pes nastaven ");
				__builder.OpenElement(5, "a");
				__builder.AddAttribute(6, "href", $"javascript:void(0)");
				__builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, b => removeDog(b)));
				__builder.AddContent(8, $"odebrat");
				__builder.CloseElement();
				__builder.CloseElement();
			}
			else
			{
				__builder.OpenElement(9, "a");
				__builder.AddAttribute(10, "href", $"javascript:void(0)");
				__builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, b => addDog(b)));
				__builder.AddAttribute(12, "class", "pes");
				__builder.AddMarkupContent(13, "Hlídací pes");
				__builder.CloseElement();
			}
		}

		__builder.CloseElement();
	}


	[Parameter]
	public string? ParentUUID { get; set; }

	[Parameter]
	public string? ModuleKey { get; set; }

	[Inject] private WatchDogService watchDogService { get; set; }

	protected override async Task OnInitializedAsync()
	{
		await base.OnInitializedAsync();

		// The lookup is skipped for a null or empty ParentUUID, which leaves watchDog null.
		if (!String.IsNullOrEmpty(ParentUUID))
		{
			this.watchDog = await watchDogService.GetFromCookies(ParentUUID, site?.FullName, ModuleKey);
		}
	}

	protected async Task addDog(MouseEventArgs e)
	{
		await modalService.ShowInputAsync<string>("Zadejte e-mail na který zašleme informaci o naskladnění", null, async (b, val) =>
		{
			if (b == Develope.Web.ModalButtonType.Ok)
			{
				try
				{
					// An invalid address, with null checked as empty, throws so the catch below
					// shows the error instead of creating anything.
					if (!Develope.Web.Models.EmailValidation.ValidateEmail(val ?? "")) throw new Exception("Zadaný e-mail není platný");

					// The current raw URL is stored together with the e-mail, site name and module
					// key.
					this.watchDog = await watchDogService.Create(ParentUUID, val, frontRequestInfoService.GetRawUrl(), site?.FullName, ModuleKey);


					await modalService.ShowMessageAsync(Develope.Web.MessageLevel.Success, "Hlídací pes byl nastaven.", null, false, 10000);
				}
				catch (Exception ex)
				{
					await modalService.ShowExceptionAsync(ex, "Chyba vytvoření hlídacího psa: " + ex.Message, false);
				}
			}

			// This runs whichever button was pressed, so a cancelled prompt also re-renders.
			await InvokeAsync(StateHasChanged);

		}, o => Task.FromResult("@"));

	}

	protected async Task removeDog(MouseEventArgs e)
	{
		if (watchDog != null)
		{
			await modalService.ShowConfirmAsync("Odebrat hlídacího psa", "Opravdu chcete odebrat hlídacího psa?", async b =>
			{

				if (b == Develope.Web.ModalButtonType.Yes)
				{
					try
					{
						// The field is cleared only after Remove returns. If Remove throws, the
						// watchdog stays set and the remove link keeps showing.
						await watchDogService.Remove(watchDog);
						this.watchDog = null;

						await modalService.ShowMessageAsync(Develope.Web.MessageLevel.Success, "Hlídací pes byl odebrán.", null, false, 10000);
					}
					catch (Exception ex)
					{
						await modalService.ShowExceptionAsync(ex, "Chyba odebrání hlídacího psa: " + ex.Message, false);

					}
					await InvokeAsync(StateHasChanged);
				}

				// The callback returns true whichever button was chosen.
				return true;
			});
		}
	}
}
