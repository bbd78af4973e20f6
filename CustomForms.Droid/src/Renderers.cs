using CustomForms.Core;
using CustomForms.Core.Fields;
using CustomForms.Droid;

// The renderer of each field type and the form activity, found by Factory.RegisterRenderers. An app
// assembly may declare its own to replace these.
[assembly: FormRenderer(typeof(CustomForm))]
[assembly: ElementRenderer(typeof(AudioField), typeof(AudioFieldRenderer))]
[assembly: ElementRenderer(typeof(ButtonField), typeof(ButtonFieldRenderer))]
[assembly: ElementRenderer(typeof(CheckboxField), typeof(CheckboxFieldRenderer))]
[assembly: ElementRenderer(typeof(DateField), typeof(DateFieldRenderer))]
[assembly: ElementRenderer(typeof(DateTimeField), typeof(DateTimeFieldRenderer))]
[assembly: ElementRenderer(typeof(DropdownField), typeof(DropdownFieldRenderer))]
[assembly: ElementRenderer(typeof(EmailField), typeof(EmailFieldRenderer))]
[assembly: ElementRenderer(typeof(MessageField), typeof(MessageFieldRenderer))]
[assembly: ElementRenderer(typeof(ModalField), typeof(ModalFieldRenderer))]
[assembly: ElementRenderer(typeof(MultipleChoiceField), typeof(MultipleChoiceFieldRenderer))]
[assembly: ElementRenderer(typeof(OpportunityListField), typeof(OpportunityListFieldRenderer))]
[assembly: ElementRenderer(typeof(PhotoField), typeof(PhotoFieldRenderer))]
[assembly: ElementRenderer(typeof(RatingField), typeof(RatingFieldRenderer))]
[assembly: ElementRenderer(typeof(SignatureField), typeof(SignatureFieldRenderer))]
[assembly: ElementRenderer(typeof(SingleChoiceField), typeof(SingleChoiceFieldRenderer))]
[assembly: ElementRenderer(typeof(SwitchField), typeof(SwitchFieldRenderer))]
[assembly: ElementRenderer(typeof(TextField), typeof(TextFieldRenderer))]
[assembly: ElementRenderer(typeof(TimeField), typeof(TimeFieldRenderer))]
[assembly: ElementRenderer(typeof(TimerField), typeof(TimerFieldRenderer))]
[assembly: ElementRenderer(typeof(VideoField), typeof(VideoFieldRenderer))]
