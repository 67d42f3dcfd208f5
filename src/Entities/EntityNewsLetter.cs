/*
 * Newsletter settings tied to an action: an active flag, a periodicity string and a non-nullable
 * PeriodDate.
 */
using System;

namespace Entities
{
    public class EntityNewsLetter
    {
        public int NewsLetterId { get; set; }
        public int ActionId { get; set; }
        public string ExtId { get; set; }
        public bool IsActive { get; set; }
        public string Periodicity { get; set; }
        public DateTime PeriodDate { get; set; }
    }
}
