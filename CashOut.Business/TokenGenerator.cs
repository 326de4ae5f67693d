/*
 * Builds and signs a JWT from a flat dictionary of claim names and values, using settings read
 * from app config on each call.
 */
using Microsoft.IdentityModel.Tokens;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using System.Text;

namespace CashOut.Business
    {
    /// <summary>
    /// Issues the session JWT that TokenValidationHandler.ValidarToken checks: the same secret
    /// bytes, audience and issuer from app config, and an expiry JWT_EXPIRE_MINUTES from now.
    /// </summary>
    public static class TokenGenerator
        {
        public static string GenerateTokenJwt(Dictionary<string, string> claims)
            {
            var secretKey = ConfigurationManager.AppSettings["JWT_SECRET_KEY"];
            var audienceToken = ConfigurationManager.AppSettings["JWT_AUDIENCE_TOKEN"];
            var issuerToken = ConfigurationManager.AppSettings["JWT_ISSUER_TOKEN"];
            var expireTime = ConfigurationManager.AppSettings["JWT_EXPIRE_MINUTES"];

            // Encoding.Default is the process's default text encoding, so a non-ASCII secret can
            // map to different key bytes where that default differs.
            var securityKey = new SymmetricSecurityKey(Encoding.Default.GetBytes(secretKey));
            var signingCredentials = new SigningCredentials(securityKey, SecurityAlgorithms.HmacSha256Signature);
            // Null values become empty strings because Claim rejects a null value. Dictionary keys
            // are unique, so each claim type appears once.
            var claimsIdentity = new ClaimsIdentity(claims.Select(c => new Claim(c.Key, c.Value ?? "")));

            var tokenHandler = new JwtSecurityTokenHandler();
            // The lifetime starts now in UTC. A JWT_EXPIRE_MINUTES of "30" gives an expiry 30
            // minutes later, a missing setting converts to 0, and a non-numeric one throws
            // FormatException.
            var jwtSecurityToken = tokenHandler.CreateJwtSecurityToken(
                audience: audienceToken,
                issuer: issuerToken,
                subject: claimsIdentity,
                notBefore: DateTime.UtcNow,
                expires: DateTime.UtcNow.AddMinutes(Convert.ToInt32(expireTime)),
                signingCredentials: signingCredentials);

            return tokenHandler.WriteToken(jwtSecurityToken);
            }
        }
    }
