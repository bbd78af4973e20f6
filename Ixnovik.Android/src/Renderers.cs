using CustomForms.Core;
using CustomForms.Core.Fields;
using Ixnovik.Android;

// The app's form activity and its renderer of the opportunity list. Factory.RegisterRenderers reads
// them after CustomForms.Droid's own, so they replace its defaults.
[assembly: FormRenderer(typeof(IxnovikCustomForm))]
[assembly: ElementRenderer(typeof(OpportunityListField), typeof(OpportunityListRenderer))]
