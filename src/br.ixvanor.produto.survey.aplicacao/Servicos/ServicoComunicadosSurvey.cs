/*
 * Builds, without sending, one notification email per linked user, telling them they were
 * associated with an evaluation. The evaluation is loaded once and its type picks the user-facing
 * route. Each user id is then loaded and turned into a MensagemEmail that combines a fixed
 * template name, the user's layout theme, a DTO with the encoded name, title and link, and the
 * template directory from the Diretorio override. Any exception during the whole build is rethrown
 * as EnvioDeEmailException.
 */
using br.ixvanor.produto.core.aplicacao.Servicos.PortalHCM;
using br.ixvanor.produto.core.dominio.Core.DTO;
using br.ixvanor.produto.core.dominio.Core.Entidades;
using br.ixvanor.produto.core.dominio.Core.Entidades.Interfaces;
using br.ixvanor.produto.core.dominio.Core.Excecoes;
using br.ixvanor.produto.core.dominio.Core.Infra;
using br.ixvanor.produto.core.dominio.Core.Repositorios;
using br.ixvanor.produto.core.dominio.Core.Servicos;
using br.ixvanor.produto.core.dominio.Produtos.Survey.Entidades.Interfaces;
using br.ixvanor.produto.core.dominio.Produtos.Survey.ObjetosValor;
using br.ixvanor.produto.core.infra.Servicos;
using br.ixvanor.produto.survey.dominio.Repositorios;
using br.ixvanor.produto.survey.dominio.Servicos;
using System;
using System.Collections.Generic;
using System.Web;

namespace br.ixvanor.produto.survey.aplicacao.Servicos
{
    public class ServicoComunicadosSurvey : ServicoComunicadoBase, IServicoComunicadosSurvey
    {
        private readonly IRepositorioUsuario _repositorioUsuario;
        private readonly IRepositorioAvaliacaoPesquisa _repositorioAvaliacaoPesquisa;
        private readonly IServicoIdioma _servicoIdioma;
        private readonly IServicoTemaLayout _servicoTemaLayout;

        public ServicoComunicadosSurvey(IRepositorioUsuario repositorioUsuario, IRepositorioAvaliacaoPesquisa repositorioAvaliacaoPesquisa, IServicoIdioma servicoIdioma, IServicoTemaLayout servicoTemaLayout)
        {
            _repositorioUsuario = repositorioUsuario;
            _repositorioAvaliacaoPesquisa = repositorioAvaliacaoPesquisa;
            _servicoIdioma = servicoIdioma;
            _servicoTemaLayout = servicoTemaLayout;
        }

        /// <summary>
        /// The {0} slot is not filled in this class; the name is passed unchanged to MensagemEmail.
        /// </summary>
        private const string TEMPLATE_AVISO_USUARIO_VINCULADO_AVALIACAO = "aviso-avaliacao-usuario-vinculado.{0}.cshtml";
        public List<IMensagemEmail> UsuarioAssociadoNaAvaliacao(int idAvaliacaoPesquisa, List<int> idsUsuarios)
        {
            try
            {
                var emailList = new List<IMensagemEmail>();
                var avaliacaoPesquisa = _repositorioAvaliacaoPesquisa.ObterPorId(idAvaliacaoPesquisa);
                // Anonymous evaluations link to the PesquisaAnonima page, and every other type
                // links to the AvaliacaoPesquisa/RealizarAvaliacao page.
                string path = (avaliacaoPesquisa.Tipo == AvaliacaoPesquisaTipo.Anonima)?"PesquisaAnonima": "AvaliacaoPesquisa/RealizarAvaliacao";
                
                // An empty id list returns an empty list, and a repeated id produces a repeated
                // message.
                foreach (var idUsuario in idsUsuarios)
                {
                    var usuario = _repositorioUsuario.ObterPorId(idUsuario);
                    var tema = _servicoTemaLayout.ObterNomeDoTema(usuario.IdTemaLayout);

                    // Users without an email are skipped silently, so the result can be shorter
                    // than idsUsuarios.
                    if (!String.IsNullOrEmpty(usuario.Email))
                    {
                        // The user's name and the evaluation title, taken in the current language,
                        // are HTML-encoded before they go into the .cshtml template. The link
                        // carries the evaluation id, the user's own id as idContexto and the
                        // MembroDoGrupoPulsePerso context type, and is passed through TratarUrl.
                        // For evaluation 15 and user 7 of a non-anonymous type, the URL before
                        // TratarUrl is
                        // {base}/AvaliacaoPesquisa/RealizarAvaliacao?idAvaliacaoPesquisa=15&idContexto=7&contextoTipo=MembroDoGrupoPulsePerso.
                        var mensagem = new MensagemEmail(
                            usuario.Email,
                            TEMPLATE_AVISO_USUARIO_VINCULADO_AVALIACAO,
                            usuario.IdTemaLayout,
                            new MensagemDTO
                            {
                                IdUsuario = usuario.Id,
                                Nome = HttpUtility.HtmlEncode(usuario.Nome),
                                Mensagem = HttpUtility.HtmlEncode(avaliacaoPesquisa.Traducoes.ObterTraducaoNoIdiomaCorrente(_servicoIdioma).Titulo),
                                Link = ServicoDeTratamentoDosLinksEnviadosNosEmails.TratarUrl($"{Configuracoes.SurveyUserUrlBase}/" + path + $"?idAvaliacaoPesquisa={avaliacaoPesquisa.Id}&idContexto={usuario.Id}&contextoTipo={AvaliacaoPesquisaContextoTipo.MembroDoGrupoPulsePerso}")
                            },
                           Diretorio
                        );
                        emailList.Add(mensagem);
                    }
                }
                return emailList;
            }
            catch (Exception ex)
            {
                // Any failure, such as an unknown evaluation or user id or a missing translation,
                // discards the messages built so far and surfaces as EnvioDeEmailException
                // wrapping the original exception.
                throw new EnvioDeEmailException(ex);
            }
        }

        /// <summary>
        /// Supplies the survey template directory that each MensagemEmail above receives.
        /// </summary>
        public override string Diretorio
        {
            get { return Configuracoes.DiretorioTemplatesEmailSurvey; }
        }
    }
}
