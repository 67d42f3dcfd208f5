/*
 * Checks external property definitions, their values and their families. Editor view models are
 * saved together with translation fields built by ResourcesData.Form. The tests cover the trimming
 * of labels and ids, the combining of kind flags, lookups by key and by external id, translation
 * fallback, values posted with a form prefix, and deletion. Each test signs in its own member, and
 * unique external ids come from TestData.Unique.
 */
using System.Collections.Generic;
using System.Linq;
using kernel.Enums;
using Models.Areas.BackOffice.EditorFor;
using Models.Areas.Shared;
using Xunit;
using static Business.Tests.ResourcesData;

namespace Business.Tests
{
    public class ResourcesExtPropTests
    {
        /// <summary>
        /// Form field that carries the en-US title translation. The family test uses the matching
        /// ".content" field for the description.
        /// </summary>
        const string English = "translations.item.en-US.title";

        [Fact]
        public void DefinitionSavedFromTheEditorWithTranslationAndValues()
        {
            var member = TestData.SignedIn();
            string ext = TestData.Unique("EP");
            // The Destination list holds kind values as strings, and they are stored as one
            // combined flag value.
            var def = BusinessExtPropDef.Save(new EditorForDynamicalExternalProperty
            {
                Key = new VMTextBox("level"), Title = new VMTextBox(" Niveau "), Type = new VMDropDownList("list"), ExternalId = new VMTextBox(ext),
                Destination = new VMListBox(new List<string> { ((int)ExtPropDefKind.IdeaIdea).ToString(), ((int)ExtPropDefKind.PMember).ToString() }),
                DisplayOutsideForm = new VMCheckbox(true), EnableForSearch = new VMCheckbox(true), SortOrder = new VMTextBox("3")
            }, Form(English, "Level"));

            var stored = BusinessExtPropDef.Get(def.ExtPropDefId);
            // The title " Niveau " is stored trimmed, and SortOrder is parsed from the text "3".
            Assert.Equal("Niveau", stored.Label);
            Assert.Equal(ExtPropDefKind.IdeaIdea | ExtPropDefKind.PMember, stored.Kind);
            Assert.True(stored.IsSearchFilter);
            Assert.Equal(3, stored.SortOrder);
            // The external id lookup ignores the leading space in its argument.
            Assert.Equal(def.ExtPropDefId, BusinessExtPropDef.GetByExtId(member.ProjectId, " " + ext).ExtPropDefId);
            Assert.Equal(def.ExtPropDefId, BusinessExtPropDef.GetByKey(member.ProjectId, "level").ExtPropDefId);
            Assert.Equal("Level", BusinessExtPropDef.GetTranslatedLabel("en-US", def.ExtPropDefId));
            // Exist reports a clash only for another definition: with id 0 the new external id is
            // taken, while with the definition's own id it is not.
            Assert.True(BusinessExtPropDef.Exist(0, ext));
            Assert.False(BusinessExtPropDef.Exist(def.ExtPropDefId, ext));

            // The value is trimmed, and its en-US translation comes from the form.
            var value = BusinessExtPropDefValue.Save(new EditorForDynamicalExternalPropertyValue { ExtPropDefId = def.ExtPropDefId, Value = new VMTextBox(" debutant ") },
                Form(English, "beginner"));
            Assert.Equal("debutant", BusinessExtPropDefValue.Get(value.ExtPropDefValueId).Value);
            Assert.Equal("beginner", BusinessExtPropDefValue.GetTranslationForValue(member.ProjectId, "level", "en-US", "debutant"));
            // A value with no stored translation is returned as given.
            Assert.Equal("expert", BusinessExtPropDefValue.GetTranslationForValue(member.ProjectId, "level", "en-US", "expert"));
            Assert.True(BusinessExtPropDefValue.Drop(value.ExtPropDefValueId));
            Assert.Empty(BusinessExtPropDefValue.GetValues(def.ExtPropDefId));

            // Deleting an unknown key returns false; the known key is removed and Get returns
            // null.
            Assert.False(BusinessExtPropDef.Delete(member.ProjectId, "unknown"));
            Assert.True(BusinessExtPropDef.Delete(member.ProjectId, "level"));
            Assert.Null(BusinessExtPropDef.Get(def.ExtPropDefId));
        }

        [Fact]
        public void ValuesPostedForAResourceAreSetOrDropped()
        {
            var member = TestData.SignedIn();
            // The positional Save overload creates definitions directly; "badge" belongs to the
            // PMember kind, not to resources.
            BusinessExtPropDef.Save(member.ProjectId, "color", "string", "Couleur", false, ExtPropDefKind.IdeaIdea);
            BusinessExtPropDef.Save(member.ProjectId, "online", "bool", "En ligne", false, ExtPropDefKind.IdeaIdea);
            BusinessExtPropDef.Save(member.ProjectId, "badge", "string", "Badge", false, ExtPropDefKind.PMember);
            // A blank key is refused and Save returns null.
            Assert.Null(BusinessExtPropDef.Save(member.ProjectId, " ", "string", "vide", false, ExtPropDefKind.IdeaIdea));
            var resource = Resource(member, "with properties");
            BusinessExtPropDef.SetExtProp(ExtPropDefKind.IdeaIdea, "color", "blue", resource.IdeaId);

            // The form fields carry the "p." prefix. The earlier "blue" for color is dropped by
            // the empty value, "on" is stored as "true", and "badge" is skipped because its
            // definition is of another kind.
            BusinessExtPropDef.Save("p.", resource.IdeaId, ExtPropDefKind.IdeaIdea, Form("p.color", "", "p.online", "on", "p.badge", "gold"));
            // An empty value drops the property, a checked box is "true", another kind's definition is not read.
            Assert.Equal(new[] { "online" }, BusinessExtPropDef.GetAllExtProp(ExtPropDefKind.IdeaIdea, resource.IdeaId, "fr-FR").Select(p => p.Key));
            Assert.Equal("true", BusinessExtPropDef.GetExtProp(ExtPropDefKind.IdeaIdea, "online", resource.IdeaId));

            BusinessExtPropDef.SetExtProp(ExtPropDefKind.PMember, "badge", "silver", member.PMemberId);
            Assert.Equal("silver", BusinessExtPropDef.GetExtProp(ExtPropDefKind.PMember, "badge", member.PMemberId));
            // The type "BOOL" finds the definition saved with "bool", so the type match ignores
            // case here.
            Assert.Equal("online", BusinessExtPropDef.GetExtProps(ExtPropDefKind.IdeaIdea, "BOOL", member.ProjectId).Single().Key);
            // For a key that already exists, GetOrCreateBool yields one entry for it.
            Assert.Single(BusinessExtPropDef.GetOrCreateBool(member.ProjectId, "online", "x", ExtPropDefKind.IdeaIdea, "bool"));
        }

        [Fact]
        public void FamilySavedTranslatedAndDeleted()
        {
            var member = TestData.SignedIn();
            string ext = TestData.Unique("FAM");
            var family = BusinessExtPropDefFamily.Save(new EditorForDynamicalExternalPropertyFamily
            {
                Title = new VMTextBox("Administratif"), ExternalId = new VMTextBox(ext), Order = new VMTextBox("2"), Description = new VMTextArea("papiers")
            }, Form(English, "Paperwork", "translations.item.en-US.content", "papers"));
            // Order is parsed from the text "2", and the family is found by its external id within
            // the project.
            Assert.Equal(2, BusinessExtPropDefFamily.Get(ext, member.ProjectId).Order);
            Assert.Equal("Paperwork", BusinessExtPropDefFamily.GetTranslatedTitle("en-US", family.Id));
            Assert.Equal("papers", BusinessExtPropDefFamily.GetTranslatedDescription("en-US", family.Id));
            Assert.True(BusinessExtPropDefFamily.Exist(0, ext));
            Assert.True(BusinessExtPropDefFamily.Delete(family.Id));
            Assert.Null(BusinessExtPropDefFamily.Get(family.Id));
        }
    }
}
