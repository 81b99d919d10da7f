/*
 * Reads the device's native phonebook for the JavaScript bridge and answers with Result objects
 * whose payload is JSON or a formatted contact list. GetContact and SearchContacts each build an
 * AddressBook with contact aggregation preferred and ask for permission first. Each native contact
 * they select passes through ConvertContact, which flattens it into the app's own Contact DTO.
 * SearchContacts also relies on the base class's shared cancellation token source, which it
 * creates before the search and disposes after it.
 */
using Android.App;
using CALBEREL.Atlas.Web.ServerPush.Base;
using Result = CALBEREL.Atlas.Web.ServerPush.Base.Result;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CALBEREL.SoldeTor.Net;
using Xamarin.Contacts;
using CALBEREL.SoldeTor.Mvc.Dto.Contacts;
using ContactCls = CALBEREL.SoldeTor.Mvc.Dto.Contacts.Contact;
using CALBEREL.SoldeTor.Base;
using Xamarin.Forms;

namespace CALBEREL.SoldeTor.Android.Net
{
  public class JSBridgePlatform : JSBridgePlatformBase
  {
    #region Private Methods

    /// <summary>
    /// Converts the external Contact to the ContactCls
    /// </summary>
    /// <param name="c">the external Contact</param>
    /// <returns>the ContactCls</returns>
    private ContactCls ConvertContact(global::Xamarin.Contacts.Contact c)
    {
      string id = c.Id;
      string firstname = c.FirstName;
      string lastname = c.LastName;
      string displayname = c.DisplayName;
      string street = null;
      string postalcode = null;
      string city = null;
      string country = null;
      string company = null;
      string phoneMobilePrivate = null;
      string phoneCompany = null;
      string phoneMobile = null;
      string phoneOther = null;
      string phonePrivate = null;
      string email = null;
      string email2 = null;


      // Only one address is copied. A Home address wins, and otherwise the first Work or Other
      // entry is used. For example, a contact holding a Work address and then a Home address
      // yields the Home fields.
      if (c.Addresses != null)
      {
        Address address = null;
        if ((address = c.Addresses.FirstOrDefault(a => (a.Type == AddressType.Home))) != null ||
            (address = c.Addresses.FirstOrDefault(a => a.Type == AddressType.Work || a.Type == AddressType.Other)) != null)
        {
          city = address.City;
          country = address.Country;
          postalcode = address.PostalCode;
          street = address.StreetAddress;
        }
      }
      if (c.Phones != null)
      {
        Phone phone = null;
        // Each phone type fills its own slot from the first number of that type, so further
        // numbers of the same type are dropped. Types other than Home, Mobile, Work and Other are
        // ignored.
        if ((phone = c.Phones.FirstOrDefault(p => p.Type == PhoneType.Home)) != null)
          phonePrivate = phone.Number;
        if ((phone = c.Phones.FirstOrDefault(p => p.Type == PhoneType.Mobile)) != null)
          phoneMobilePrivate = phone.Number;
        if ((phone = c.Phones.FirstOrDefault(p => p.Type == PhoneType.Work)) != null)
          phoneCompany = phone.Number;
        if ((phone = c.Phones.FirstOrDefault(p => p.Type == PhoneType.Other)) != null)
          phoneOther = phone.Number;
      }
      if (c.Organizations != null)
      {
        Organization organization = null;
        // Only a Work-typed organization sets the company, so organizations of any other type
        // leave it null.
        if ((organization = c.Organizations.FirstOrDefault(o => o.Type == OrganizationType.Work)) != null)
          company = organization.Name;
      }
      if (c.Emails != null)
      {
        Email emailEntry = null;
        // The Home address goes to EMail2 and the Work address to EMail1, which is the reverse of
        // the order in which they are read.
        if ((emailEntry = c.Emails.FirstOrDefault(e => (e.Type == EmailType.Home))) != null)
          email2 = emailEntry.Address;
        if ((emailEntry = c.Emails.FirstOrDefault(e => (e.Type == EmailType.Work))) != null)
          email = emailEntry.Address;
      }

      var contact = new ContactCls
      {
        City = city,
        CnoCompany = phoneCompany,
        CnoMobile = phoneMobilePrivate,
        CnoOther = phoneOther,
        CnoPrivate = phonePrivate,
        Company = company,
        Country = country,
        DisplayName = displayname,
        EMail1 = email,
        EMail2 = email2,
        Firstname = firstname,
        Id = id,
        Name = lastname,
        PostalCode = postalcode,
        Source = ContactSources.Native,
        Street = street
      };
      return (contact);
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Retrieves the specified contact from the native phonebook
    /// </summary>
    /// <param name="id">the id of the contact</param>
    /// <returns>the Result with the accordant Contact</returns>
    public override async Task<Result> GetContact(string id)
    {

      try
      {
        // PreferContactAggregation asks for merged contacts, which decides which Id values the
        // comparison below can match.
        var addressBook = new AddressBook(global::Android.App.Application.Context) { PreferContactAggregation = true };
        if (addressBook != null)
        {
          if (await addressBook.RequestPermission())
          {
            ContactCls contact = null;
            // The Id is compared without regard to case. A contact whose Id is null is compared as
            // an empty string and never throws.
            var linq = 
              from c in addressBook.AsEnumerable()
              where (c != null) && ((c.Id ?? string.Empty).Equals(id, StringComparison.OrdinalIgnoreCase))
              select ConvertContact(c);
            // A missing contact falls through to the Exception result at the end, the same as a
            // thrown error, so callers cannot tell the two apart.
            if ((contact = linq.FirstOrDefault()) != null)
              return (new Result(ResultTypes.Success, Newtonsoft.Json.JsonConvert.SerializeObject(contact), "GetContact"));
          }
          else
            return (new Result(ResultTypes.NoPermit, null, "GetContact"));
        }
      }
      catch { }
      return (new Result(ResultTypes.Exception, null, "GetContact"));
    }

    /// <summary>
    /// Searches for contacts on the phone based on a specified search text.
    /// </summary>
    /// <param name="searchText">The text to search for in the contact database.</param>
    public override async Task<Result> SearchContacts(string searchText)
    {
      try
      {
        var addressBook = new AddressBook(global::Android.App.Application.Context) { PreferContactAggregation = true };
        if (!await addressBook.RequestPermission())
          return (FormatSearchContactsResult(null, ResultTypes.NoPermit));

        // The token source must exist before the background task reads
        // SearchContactsCancellationTokenSource.
        CreateSearchContactsCancellationTokenSource();

        Result result = await Task.Run(() =>
        {
          // A cancellation requested before the task starts gives an Exception result, not an
          // empty success.
          if (SearchContactsCancellationTokenSource.IsCancellationRequested)
            return (FormatSearchContactsResult(null, ResultTypes.Exception));

          int count = 0;
          SearchString searchString = new SearchString(searchText, SearchStringMatchTypes.Contains);
          List<string> values = new List<string>();
          // The predicate closes over count and values. Because count only grows on a match, at
          // most SEARCH_SIZELIMIT contacts are accepted, and every contact after that limit or
          // after a cancellation is rejected without its names being checked.
          Func<global::Xamarin.Contacts.Contact, bool> matches = contact =>
          {
            if (SearchContactsCancellationTokenSource.IsCancellationRequested || count >= Base.Contacts.SEARCH_SIZELIMIT)
              return (false);
            // The one list is reused for each contact, so it has to be cleared before the current
            // contact's first, last and middle names are added. Blank names are left out.
            values.Clear();
            if (!string.IsNullOrWhiteSpace(contact.FirstName))
              values.Add(contact.FirstName);
            if (!string.IsNullOrWhiteSpace(contact.LastName))
              values.Add(contact.LastName);
            if (!string.IsNullOrWhiteSpace(contact.MiddleName))
              values.Add(contact.MiddleName);
            if (searchString.Check(values.ToArray(), null))
            {
              count++;
              return (true);
            }
            return (false);
          };
          // The query is lazy, so matching and conversion only run when ToList enumerates it
          // inside this task. If cancellation arrives after a match, the select yields null, and
          // the filter below removes that null.
          var linq =
            from c in addressBook.AsEnumerable()
              where matches(c)
              select (SearchContactsCancellationTokenSource.IsCancellationRequested ? null : ConvertContact(c));
          var result1 = FormatSearchContactsResult(
            (from c in linq
             where c != null && !c.IsEmpty
             select c).
               ToList(), ResultTypes.Success);
          return (result1);
        });

        // The token source is disposed only on the normal path. If an exception is thrown, control
        // goes straight to the Exception result below.
        DisposeSearchContactsCancellationTokenSource(false);
        return (result);
      }
      catch { }
      return (FormatSearchContactsResult(null, ResultTypes.Exception));
    }

    #endregion
  }
}
