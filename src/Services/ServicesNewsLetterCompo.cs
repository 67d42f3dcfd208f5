/*
 * Creates, reads, updates and deletes NewsLetterCompo rows, each giving a quantity, a type and a
 * tag for one newsletter. All reads share Select, whose aliases map the columns onto
 * EntityNewsLetterCompo; writes return the new id or the affected row count.
 * ServicesNewsLetter.Delete removes a newsletter's components before the newsletter.
 */
using System.Collections.Generic;
using Entities;

namespace Services
{
    /// <summary>
    /// Components of a newsletter: how many resources of which type or tag it lists (NewsLetterCompo).
    /// </summary>
    public static class ServicesNewsLetterCompo
    {
        const string Select = "select c.nlcompo_id as news_letter_compo_id, c.newsletter_id as news_letter_id, c.quantity, c.type, c.tag_id from NewsLetterCompo c ";

        public static int Create(int newsLetterId, int quantity, string type, int tagId) =>
            Db.Scalar<int>("insert into NewsLetterCompo (newsletter_id, quantity, type, tag_id) values (@newsLetterId, @quantity, @type, @tagId) returning nlcompo_id",
                new { newsLetterId, quantity, type, tagId });

        /// <summary>
        /// Components come back in creation order, by id.
        /// </summary>
        public static List<EntityNewsLetterCompo> GetByNLId(int newsLetterId) =>
            Db.Query<EntityNewsLetterCompo>(Select + "where c.newsletter_id = @newsLetterId order by c.nlcompo_id", new { newsLetterId });

        public static EntityNewsLetterCompo GetByNLCompoId(int newsLetterCompoId) =>
            Db.First<EntityNewsLetterCompo>(Select + "where c.nlcompo_id = @newsLetterCompoId", new { newsLetterCompoId });

        public static int Delete(int newsLetterCompoId) => Db.Execute("delete from NewsLetterCompo where nlcompo_id = @newsLetterCompoId", new { newsLetterCompoId });

        /// <summary>
        /// newsletter_id is not written, so a component stays with its newsletter; moving it means
        /// deleting and creating again.
        /// </summary>
        public static int Update(EntityNewsLetterCompo compo) =>
            Db.Execute("update NewsLetterCompo set quantity = @Quantity, type = @Type, tag_id = @TagId where nlcompo_id = @NewsLetterCompoId", compo);
    }
}
