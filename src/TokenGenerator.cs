using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using System.Text;
using kernel;
using Microsoft.AspNet.Identity;
using Microsoft.IdentityModel.Tokens;
using Services;


namespace Business
{
    /// <summary>
    /// Creates and checks HMAC-SHA256 JWTs signed with the shared application secret.
    /// </summary>
    public static class TokenGenerator
    {
        /// <summary>
        /// Generate a Jwt Token, the key used to generate the key is the same stored in CfgVar.JWT_APPLICATION_SECRET
        /// </summary>
        /// <param name="claims">A dictionnary of key, value that represent a token claim</param>
        /// <returns>A string containing the token encoded</returns>
        public static string GenerateToken(List<KeyValuePair<string, string>> claims, DateTime ValidFrom)
        {
            // The secret is ASCII-encoded; ValidateCurrentToken must build the key identically or
            // all signatures fail.
            var symmetricKey = new SymmetricSecurityKey(Encoding.ASCII.GetBytes(CfgVar.JWT_APPLICATION_SECRET));
            var jwtTokenHandler = new JwtSecurityTokenHandler();

            var tokenDescriptor = new SecurityTokenDescriptor
            {
                Subject = new ClaimsIdentity(claims.Select(c => new Claim(c.Key, c.Value.ToString())).ToArray()),
                NotBefore = ValidFrom,
                Expires = DateTime.UtcNow.AddDays(CfgVar.JWT_APPLICATION_TOKEN_EXPIRES_DAYS),
                Issuer = CfgVar.JWT_APPLICATION_ISSUER,
                SigningCredentials = new SigningCredentials(symmetricKey, SecurityAlgorithms.HmacSha256Signature)
            };
            var stoken = jwtTokenHandler.CreateToken(tokenDescriptor);
            return jwtTokenHandler.WriteToken(stoken);
        }

        /// <summary>
        /// Validate a given token with our secret used to sign it
        /// </summary>
        /// <param name="token">A Jwt Token string</param>
        /// <returns>True if the token is valid, otherwise false</returns>
        public static bool ValidateCurrentToken(string token)
        {
            var symmetricKey = new SymmetricSecurityKey(Encoding.ASCII.GetBytes(CfgVar.JWT_APPLICATION_SECRET));
            var tokenHandler = new JwtSecurityTokenHandler();
            try
            {
                SecurityToken securityToken;
                // Lifetime is checked by default; with zero clock skew a token is rejected right
                // at its expiry or before its NotBefore.
                tokenHandler.ValidateToken(token, new TokenValidationParameters()
                {
                    ValidateIssuerSigningKey = true,
                    ValidateIssuer = true, //La plateforme
                    ValidateAudience = false, //Le client si besoin
                    ValidIssuer = CfgVar.JWT_APPLICATION_ISSUER,
                    ClockSkew = TimeSpan.Zero,
                    IssuerSigningKey = symmetricKey
                }, out securityToken);


            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Try to get the value for a claimType
        /// </summary>
        /// <param name="token">The given token</param>
        /// <param name="claimType">The claim type</param>
        /// <returns>The value of the given claim or Null if it is not existing</returns>
        public static string GetClaim(string token, string claimType)
        {
            // Reads without checking signature or lifetime; call ValidateCurrentToken first if the
            // claim must be genuine.
            var jwttoken = new JwtSecurityTokenHandler();
            JwtSecurityToken strtoken = null;
            var str_tkn = token;
            try
            {
                strtoken = jwttoken.ReadToken(str_tkn) as JwtSecurityToken;
                // First throws when the claim is absent, which the catch turns into null.
                var res = strtoken.Claims.First(claim => claim.Type == claimType).Value;
                return res;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Return a JwtSecurityToken from a string
        /// </summary>
        /// <param name="token"></param>
        /// <returns>A JwtSecurityToken or Null if the token is not a Jwt Token</returns>
        public static JwtSecurityToken GetTokenDetails(string token)
        {
            // Also unvalidated; a malformed string throws rather than returning null.
            return new JwtSecurityTokenHandler().ReadToken(token) as JwtSecurityToken;
        }
    }
}
