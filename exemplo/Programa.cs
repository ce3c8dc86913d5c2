/*
 * Runs one end-to-end pass of the survey module against a Windsor container. It stores a language
 * and two users, registers question and evaluation categories, and creates a multiple-choice
 * question and an evaluation with a single stage. It then assigns one user, has that user start,
 * answer and close the stage, and prints status, grade, progress and details. Each step uses Ids
 * produced by earlier ones, so the order is fixed: categories before the question, the question
 * before the stage, assignment before the start, and the start before any answer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using br.ixvanor.produto.core.dominio.Core.DTO;
using br.ixvanor.produto.core.dominio.Core.Entidades;
using br.ixvanor.produto.core.dominio.Core.Repositorios;
using br.ixvanor.produto.core.dominio.Produtos.Survey.DTO;
using br.ixvanor.produto.core.dominio.Produtos.Survey.ObjetosValor;
using br.ixvanor.produto.core.dominio.Produtos.Survey.Servicos.Interfaces;
using br.ixvanor.produto.plataforma;
using br.ixvanor.produto.plataforma.Dados;
using br.ixvanor.produto.survey.aplicacao.Installers;
using br.ixvanor.produto.survey.dominio.DTO;
using br.ixvanor.produto.survey.dominio.Servicos;
using br.ixvanor.produto.survey.infra.Installers;
using Castle.Windsor;

namespace br.ixvanor.produto.survey.exemplo
{
    public static class Programa
    {
        public static void Main()
        {
            // The using block disposes the container when Main ends or throws.
            using (var container = new WindsorContainer())
            {
                // Every Resolve below depends on the registrations these three installers make, so
                // they run first.
                container.Install(new InstaladorPlataforma(), new InfraSurveyInstaller(), new AplicacaoSurveyInstaller());

                var banco = container.Resolve<BancoDeDados>();
                var portugues = new Idioma { Sigla = "pt-BR", Nome = "Português" };
                var administrador = new Usuario { Nome = "Administrador", Email = "admin@empresa.com", IdEmpresa = 1 };
                var colaboradora = new Usuario { Nome = "Ana Souza", Email = "ana@empresa.com", IdEmpresa = 1 };
                banco.Adicionar(portugues);
                banco.Adicionar(administrador);
                banco.Adicionar(colaboradora);
                // Commits the language and both users before their Ids are read and passed to the
                // services below.
                container.Resolve<IUnidadeDeTrabalho>().Salvar();

                var categoriasDeQuestao = container.Resolve<IServicoQuestaoCategoria>();
                categoriasDeQuestao.CadastrarAlterarQuestaoCategoria(new QuestaoCategoriaDTO { Nome = "Segurança do trabalho", IdIdioma = portugues.Id }, administrador.Id);
                categoriasDeQuestao.CadastrarAlterarQuestaoCategoria(new QuestaoCategoriaDTO { Nome = "Atendimento", IdIdioma = portugues.Id }, administrador.Id);
                var categoriasDeAvaliacao = container.Resolve<IServicoAvaliacaoPesquisaCategoria>();
                categoriasDeAvaliacao.CadastrarAlterarAvaliacaoPesquisaCategoria(new AvaliacaoPesquisaCategoriaDTO { Nome = "Integração", IdIdioma = portugues.Id }, administrador.Id);

                // Reads page 1 with 10 rows and no name filter, and the total comes back through
                // the out variable. Last() later picks the last category on this page for the
                // question, so that choice depends on the order the service returns.
                var questoes = categoriasDeQuestao.ObterPorFiltrosComPaginacao(null, 1, 10, out var totalDeQuestoes);
                // First() throws if a listed category has no translation.
                Console.WriteLine($"Categorias de questão ({totalDeQuestoes}): {string.Join(", ", questoes.Select(x => $"{x.Id} {x.Traducoes.First().Nome}"))}");
                var avaliacoes = categoriasDeAvaliacao.ObterPorFiltrosComPaginacao(null, 1, 10, out var totalDeAvaliacoes);
                Console.WriteLine($"Categorias de avaliação ({totalDeAvaliacoes}): {string.Join(", ", avaliacoes.Select(x => $"{x.Id} {x.Traducoes.First().Nome}"))}");

                // The returned question is kept because its Id and the Ids of its alternatives are
                // needed later for the stage and the answer.
                var questao = container.Resolve<IServicoQuestao>().Adicionar(new QuestaoDTO
                {
                    IdTipo = 1,
                    Genero = GeneroQuestao.FechadaObjetiva,
                    Texto = "Qual equipamento protege a cabeça?",
                    Idioma = new IdiomaDTO { Id = portugues.Id },
                    Categorias = { questoes.Last().Id },
                    MultiplaEscolha = new QuestaoMultiplaEscolhaDTO { Alternativas = { new QuestaoAlternativaDTO { Texto = "Capacete", EhCorreta = true }, new QuestaoAlternativaDTO { Texto = "Luva" } } }
                }, administrador.Id);

                var servico = container.Resolve<IServicoAvaliacaoPesquisa>();
                // Single() throws unless the page holds exactly one evaluation category, which
                // holds when only the one registered above exists.
                var avaliacao = servico.Adicionar(new AvaliacaoPesquisaDTO { Titulo = "Integração de segurança", IdIdioma = portugues.Id, Tipo = AvaliacaoPesquisaTipo.Avaliacao, Categorias = { avaliacoes.Single().Id } }, administrador.Id);
                // Adds one stage holding the question created above, with a cut-off of 70 and one
                // question. The translation pairs the language Id with the stage title.
                servico.CriarNovaQuestao(new AvaliacaoPesquisaEtapaDTO { IdAvaliacaoPesquisa = avaliacao.Id, Traducoes = { new KeyValuePair<int, string>(portugues.Id, "Etapa única") }, NotaDeCorte = 70, QuantidadeDeQuestoes = 1, Questoes = { new QuestaoDaEtapaDTO { IdQuestao = questao.Id } } }, administrador.Id);
                // The user is assigned here, before the start call below uses the same user Id.
                servico.AdicionarUsuarios(avaliacao.Id, new List<int> { colaboradora.Id }, administrador.Id);

                // Starts the evaluation for the assigned user under the user context type.
                servico.IniciarAvaliacaoPesquisa(avaliacao.Id, colaboradora.Id, AvaliacaoPesquisaContextoTipo.Usuario, null, null, colaboradora.Id, null);
                // Single() throws unless exactly one response exists for this evaluation and user.
                var resposta = servico.ObterAvaliacaoPesquisaRespostaDaAvaliacaoPorIdUsuario(avaliacao.Id, colaboradora.Id).Single();
                // Answers with the first alternative on the returned question; the DTO above
                // listed the correct one first.
                servico.ResponderQuestaoMultiplaEscolha(resposta.Id, questao.Id, questao.MultiplaEscolha.Alternativas.First().Id, null, true);
                // Closes the current stage, the only one, after its single question has been
                // answered.
                servico.EncerrarEtapaAtual(resposta.Id);

                var fachada = container.Resolve<IServicoSurvey>();
                // Progress, status and grade are all read for the same user, evaluation and user
                // context after the stage was closed.
                var progresso = fachada.ObterProgressoUsuario(avaliacao.Id, colaboradora);
                Console.WriteLine($"Avaliação {avaliacao.Id} \"{avaliacao.Traducoes.First().Titulo}\" para {colaboradora.Nome}: status {fachada.ObterStatusRespostaUsuario(colaboradora.Id, avaliacao.Id, colaboradora.Id, AvaliacaoPesquisaContextoTipo.Usuario)}, nota {fachada.ObterNotaRespostaUsuario(colaboradora.Id, avaliacao.Id, colaboradora.Id, AvaliacaoPesquisaContextoTipo.Usuario)}, progresso {progresso.Concluido}/{progresso.Total} etapas");
                // Prints one line for each details entry returned for this user and the single
                // evaluation Id.
                foreach (var detalhe in fachada.ObterDetalhes(colaboradora.Id, new[] { avaliacao.Id }, AvaliacaoPesquisaContextoTipo.Usuario))
                    Console.WriteLine($"Detalhes: conteúdo {detalhe.IdConteudo}, {detalhe.QtdQuestoes} questões previstas, progresso {detalhe.Progresso}%, média {detalhe.MediaNotas}, tipo {detalhe.Tipo}");
            }
        }
    }
}
