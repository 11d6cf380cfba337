/*
 * Membership user with dealer and company identification fields, plus a list of addresses and a
 * single-address shortcut over it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using Develope.Contents;
using ForeignKeyAttribute = Develope.Contents.ForeignKeyAttribute;
using Develope.Shop.Models;

namespace GarraRex.Models.Contents
{
    public class CustomMembershipUser : Develope.Membership.Models.MembershipUser
    {
        public int Dealer { get; set; }

        public string CisloFirmy { get; set; }

        public string IC { get; set; }

        public string DIC { get; set; }

        [NotMapped]
        public Address Address
        {
            // Gives the first address, or null when the list is missing or empty.
            get => Addresses?.FirstOrDefault();
            set
            {
                // Setting creates the list on first use and appends, so it does not replace the
                // current first address: with one stored address, setting another leaves the
                // getter returning the original.
                if (Addresses == null)
                    Addresses = new List<Address>();
                if (!Addresses.Contains(value))
                    Addresses.Add(value);
            }
        }

        [ForeignKey("ParentUUID", IsSingle = false)]
        public List<Address> Addresses { get; set; }

    }
}
