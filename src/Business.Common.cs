/*
 * Holds the success flag and optional message that Ajax handlers return as a small result object.
 */
using mltctrl;

using Entities;
using Services;
using System.Web;
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Cryptography;
using kernel;
using kernel.Enums;
using Newtonsoft.Json;
using Models.Areas.Shared;
using System.Drawing.Imaging;
using Microsoft.AspNet.Identity;
using Newtonsoft.Json.Linq;
using System.Web.Management;
using System.Security.Claims;
using System.Web.Hosting;
using System.Web.Caching;

namespace Business
{
    public class AjaxJsonResponse
    {
        public bool Success { get; set; }
        public string Text { get; set; }

        public AjaxJsonResponse(bool _success, string _text) { Success = _success; Text = _text; }
        /// <summary>
        /// Leaves Text null when only the success flag is given.
        /// </summary>
        public AjaxJsonResponse(bool _success) { Success = _success; }
    }
}
