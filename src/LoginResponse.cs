/*
 * Holds the data of login, register and password-reset responses as plain classes with public
 * fields, along with a few checks over them. Flags such as the premium state are strings and count
 * as set only when equal to "1". LoginResponse merges its two server arrays into one array and
 * sets each server's premium flag along the way, so Server.isPremium reflects which array a server
 * came from only after getTotalServers has run.
 */
using System;
					using System.Collections.Generic;
					using System.Linq;

					namespace TordaZo
					{
						class Account
						{
							public String name;
							public String username;
							public String birthday;
							public String country_iso;
							public String group_id;
							public String active;
							public String created_at;
							public String updated_at;
							public String last_login;
							public String is_premium;
						}

						class Config
						{
							public String secret;
							public Server[] servers;
						}

						class Server
						{
							public String title;
							public String location;
							public String host;
							public String premium;
							public Boolean isPremium()
							{
								return premium == "1";
							}
						}

						class planInUse
						{
							public String expire_date;
							public String evaluateRemaining()
							{
								// The text must match this pattern exactly or ParseExact throws,
								// and the parsed value is compared with the local clock.
								DateTime expireDate = DateTime.ParseExact(expire_date, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
								if (expireDate < DateTime.Now)
								{
									return "Expired";
								}
								// Days truncates partial days, so 36 hours left reads as "1 days
								// remaining".
								return (expireDate - DateTime.Now).Days + " days remaining";
							}
						}

						class Plans
						{
							public Monthly[] Monthly;
						}

						class Monthly
						{
							public String plan_name;
							public String plan_title;
							public String plan_price;
							public String plan_price_off;
						}

						class Discount
						{
							public String message;
						}

						class RegisterResponse
						{
							public String status;
							public Boolean recordFound;
						}

						class ForgotPasswordResponse
						{
							public String status;
						}

						class LoginResponse
						{
							public String status;
							public String sessionId;
							public Config config;
							public Account account;
							public planInUse planInUse;
							public Plans plans;
							public Discount discount;
							public Server[] servers;
							public Server[] premiumServers;
							public int expire;
							public int maxSimultaneousUse;
							public int simultaneousUse;
							public Boolean isPremium() 
							{
								return account.is_premium == "1";
							}
							public Boolean isExpired() 
							{
								return expire == 1;
							}
							public Boolean isMaxDeviceReached() 
							{
								// If both counts are zero, the limit counts as reached.
								return simultaneousUse >= maxSimultaneousUse;
							}
							public Server[] getTotalServers()
							{
								List<Server> servers = new List<Server>();
								// The same Server objects are changed in place, so their premium
								// flag stays changed after the call, and a null array makes
								// foreach throw.
								foreach (Server s in this.servers)
								{
									s.premium = "0";
									servers.Add(s);
								}
                	
								foreach (Server s in this.premiumServers)
								{
									s.premium = "1";
									servers.Add(s);
								}
                	
								return servers.ToArray();
							}
						}

					}
